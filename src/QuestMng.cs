//=================================================================================
//	クエスト管理
//=================================================================================
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

//=================================================================================
//!	クエスト管理クラス
//=================================================================================
public class QuestMng : SingletonMonoBehaviour<QuestMng> {

	//=========================================
	//!	定義
	//=========================================
	public delegate	void CallbackQuest( eQUEST_PROGRESS progress, string questid );
	
	//=========================================
	//!	メンバー変数
	//=========================================
	bool	m_valid;
	/// <summary>
	/// Counts pending progress refresh requests. Only the call that raises it from 0 to 1 starts
	/// the coroutine, and the coroutine runs one pass per count, so requests that arrive while it
	/// runs become extra passes instead of extra coroutines.
	/// </summary>
	int		m_coroutineCnt;
	/// <summary>
	/// Holds the single registered listener. CoroutineChangeProgress waits until this is non-null,
	/// so no progress pass runs until RegisterCallbackAchieve has been called.
	/// </summary>
	CallbackQuest	m_cbQuest = null;

	//=========================================
	//!	初期化と解放
	//=========================================
	protected override void Awake()
	{
		base.Awake();

		// Starts as not ready, so IsValid stays false until the first full progress pass
		// completes.
		m_valid = false;
		m_coroutineCnt = 0;
		m_cbQuest = null;
	}

	//=========================================
	//!	状態確認
	//=========================================
	public bool IsValid()
	{
	    // Becomes true only at the end of CoroutineChangeProgress, and ChangeProgress clears it
	    // again as soon as a new refresh is requested.
	    return m_valid;
	}

	//=========================================
	//!	状態確認
	//=========================================
	public bool IsWorking()
	{
	    // This is the exact negation of IsValid. It is true before the first pass and whenever a
	    // refresh is queued or running.
	    return !m_valid;
	}

	//=========================================
	//!	クエスト進捗更新
	//=========================================
    public void CommandClearMission(string objectId, int index)
    {
        // A null or empty id changes no counts and also skips the refresh.
        if(string.IsNullOrEmpty(objectId)) { return; }

        // GetProgressList clears and refills this list with the quests currently in RECEIVE,
        // sorted by quest id.
        List<entityQuestUser>   enableQuestList = new List<entityQuestUser>();
        GetProgressList(ref enableQuestList, eQUEST_PROGRESS.RECEIVE);
        foreach(var uQuest in enableQuestList) {
            // Only mission-clear quests whose first target matches both the object id and the
            // index are counted. For example, clear_id[0]="X" with clear_num[0]=2 is bumped only
            // by CommandClearMission("X", 2).
            if((eQUEST_CLEAR)uQuest.mQuest.clear != eQUEST_CLEAR.CLEAR_MISSION) { continue; }

            if (uQuest.mQuest.clear_id[0] != objectId || uQuest.mQuest.clear_num[0] != index) { continue; }

            // Only slot 0 is incremented. CoroutineChangeProgress treats num[0] > 0 as meaning the
            // mission has been cleared.
            uQuest.num[0]++;
        }

        // The refresh is requested even when no quest matched.
        ChangeProgress();
    }

    //=========================================
    //!	クエスト進捗更新
    //=========================================
	public void ChangeProgress()
    {
        // The not-ready state is set at once, so callers see pending work before the coroutine has
        // yielded even once.
        m_valid = false;
        
        // The count both queues passes and guards the coroutine start. For example, two calls
        // before a pass ends raise it to 2, and the loop then runs twice.
        m_coroutineCnt++;

        // When the count is already above 1, a coroutine is running and will consume the new
        // increment, so starting another one here is unnecessary.
        if (m_coroutineCnt == 1) {
            StartCoroutine( CoroutineChangeProgress() );
        }
    }

    //=========================================
    //!	クエスト進捗更新
    //=========================================
	public IEnumerator CoroutineChangeProgress()
    {
        //=========================================
        //!	利用可能待機
        //=========================================
        while (dbObjMap.instance.IsValid() == false) {
            // The coroutine polls once per frame. All three waits must pass in order before any
            // quest is processed, and calls to ChangeProgress made during the wait only add
            // passes.
            yield return null;
        }

        while (dbQuestUser.instance.IsValid() == false) {
            yield return null;
        }

        // If no callback is ever registered, processing never starts and m_valid stays false.
        while( m_cbQuest == null ) {
            yield return null;
        }

        //=========================================
        //!	クエスト進捗処理
        //=========================================
        List<entityQuestUser>   uQuestList = new List<entityQuestUser>();
        // Each iteration is one pass. The decrement happens only at the end of the pass, so a
        // ChangeProgress call made during a pass schedules one more pass.
        while (m_coroutineCnt > 0) {
            //=========================================
            //!	クエスト進捗更新
            //=========================================
            GetProgressList(ref uQuestList, eQUEST_PROGRESS.RECEIVE);

            // The list was filled before this loop starts. iAchieve moves quests to ACHIEVE while
            // iterating, but the list itself is not modified, so every quest received at the start
            // of the pass is visited.
            foreach (entityQuestUser uQuest in uQuestList) {
                //「受注」の場合のみ
                bool    bAchieve = false;

                objMap  map = null;
                // The clear type decides how achievement is judged. Types not listed here are
                // never achieved in this loop.
                switch ((eQUEST_CLEAR)uQuest.mQuest.clear) {
                case eQUEST_CLEAR.COLLECTION_ITEM:
                case eQUEST_CLEAR.DELIVERY_ITEM:
                    // Each count slot is refreshed from the inventory, but slots with an empty id
                    // are skipped. A skipped slot keeps its previous num and is still compared in
                    // the check below.
                    for (int j = 0; j < uQuest.mQuest.clear_id.Count; j++) {
                        if(string.IsNullOrEmpty(uQuest.mQuest.clear_id[j])) { continue; }

                        uQuest.num[j] = dbUser.instance.CountItem(uQuest.mQuest.clear_id[j]);
                    }

                    // Every slot must reach its required number. For example, clear_num {3,1} with
                    // an inventory of {3,0} gives num {3,0}, so the quest is not achieved.
                    bAchieve = true;
                    for (int j = 0; j < uQuest.mQuest.clear_id.Count; j++) {
                        if (uQuest.num[j] < uQuest.mQuest.clear_num[j]) {
                            bAchieve = false;
                        }
                    }
                    break;

                case eQUEST_CLEAR.CLEAR_MISSION:
                    // Mission quests are achieved once num[0] > 0 and the mission record exists.
                    // Field missions also require that the route's end map object exists.
                    if (uQuest.num[0] > 0) {
                        entityDungeon   mission = dbDungeon.instance.Get( uQuest.mQuest.clear_id[0], uQuest.mQuest.clear_num[0] );
                        if (mission != null) {

                            if (mission.type == eMISSION_TYPE.Field) {

                                map = dbObjMap.instance.Get( mission.routeObjectIdE );
                                if (map != null) {
                                    bAchieve        = true;
                                        
                                    map.firstAnim   = true;  //フィールドミッションは常に達成時にアニメーションする
                                    
                                    // The same end map is looked up again here to refresh its
                                    // target icon and space label.
                                    TargetIconObject( dbObjMap.instance.Get( mission.routeObjectIdE ) );
                                }

                            } else {
                                bAchieve = true;

                                // Non-field missions are achieved without a map check.
                                // TargetIconObject returns early if this lookup yields null.
                                TargetIconObject( dbObjMap.instance.Get( mission.objectId ) );
                            }
                        }
                    }
                    break;
                
                case eQUEST_CLEAR.READ_STORY:
                    // Story quests are only compared here. Their counts are not updated anywhere
                    // in this class.
                    bAchieve = true;
                    for (int j = 0; j < uQuest.mQuest.clear_id.Count; j++) {
                        if (uQuest.num[j] < uQuest.mQuest.clear_num[j]) {
                            bAchieve = false;
                        }
                    }

                    break;
                }

                if (bAchieve) {
                    // iAchieve ignores any quest that is no longer in RECEIVE, so achievement
                    // happens once per quest.
                    iAchieve(uQuest);
                }
            }

            //=========================================
            //!	クエスト表示更新
            //=========================================
            foreach (entityQuest mQuest in dbQuest.instance.Get().Values) {
                // After achievements are applied, every master quest is re-evaluated for display.
                // This may create user quest entries or raise their progress.
                iChangeProgressDisp(mQuest);
            }

            // The decrement comes after the pass, so the loop ends only when no request remains.
            m_coroutineCnt--;
        }

        //-----------------------------------------
        //	ルート計算
        //-----------------------------------------
        if (dbProgress.instance.Is( 1 ) == false) {
            // Route recalculation is skipped whenever dbProgress reports flag 1.
            navRouteMng.instance.RefreshRoute();
        }
        // The icon pass runs as its own coroutine. m_valid becomes true without waiting for the
        // icons to finish.
        QuestMng.instance.StartTargetIcon();
        
        //=========================================
        //!	完了
        //=========================================
        m_valid = true; //更新完了
    }

    //=========================================
    //!	クエスト進捗更新
    //=========================================
	public void iChangeProgressDisp( entityQuest mQuest )
    {
        // A period-limited quest that is outside its window gets no display update at all.
        if (dbQuestDispMast.instance.IsLimited(mQuest.id) == true) {
            if (dbQuestDispMast.instance.IsWithinThePeriod(mQuest.id) == false) {
                //期間内でないので何もしない
                return;
            }
        }

        bool    bRes = true;
        // A quest can be shown unconditionally, or only when every quest in disp_id has reached at
        // least ACHIEVE. A missing user entry fails the check, and any other disp type never
        // shows. For example, with disp_id {"A","B"}, A at ACHIEVE and B at RECEIVE, the quest is
        // not shown.
        switch ((eQUEST_DISP)mQuest.disp) {
        case eQUEST_DISP.UNCONDITIONAL:	// unconditionally / 無条件
            bRes = true;
            break;

        case eQUEST_DISP.QUEST_ACHIEVE:	// clear_id quest Achieve / クリア条件クエストの達成
            bRes = true;
            for(int i = 0; i < mQuest.disp_id.Count; i++) {
                entityQuestUser uQuest = dbQuestUser.instance.Get( mQuest.disp_id[i]);
                if(uQuest == null || uQuest.progress<eQUEST_PROGRESS.ACHIEVE) {
                    bRes = false;
                }
            }
            break;

        default:
            bRes = false;
            break;
        }
        
        if (bRes == false) { return; }

        switch ((eQUEST_CLEAR)mQuest.clear) {
        case eQUEST_CLEAR.CLEAR_MISSION:  // clear_id mission(s) Clear / 指定ミッション達成
                // If the mission record is missing, the quest is neither shown nor received.
                entityDungeon   mission = dbDungeon.instance.Get(mQuest.clear_id[0], mQuest.clear_num[0]);
                if (mission != null) {

                    if (mission.type == eMISSION_TYPE.Field) {
                        objMap  map = dbObjMap.instance.Get( mission.routeObjectIdE );
                        // Each of the three listed states is moved to 3, 4 or 5. Because those
                        // values exceed 2, the map no longer passes this check, so the branch
                        // fires only once per map.
                        if (map != null && map.discovery <= 2) {    //フィールドは3(!)用のみで使用する可能性があるのでそれ以外は反応しない
                            
                            switch( (eDISCOVERY)map.discovery ) {
                            case eDISCOVERY.TRUE:  //発見状態(未確認)
                                map.discovery = 3; //可視化
                                break;
                            case eDISCOVERY.ALREADY:         //発見状態(確認中)
                                map.discovery = 4; //発見に変更し、ラベル設定起動
                                break;
                            case eDISCOVERY.NOT_VISIBLE:         //発見状態(可視化後)
                                map.discovery = 5; //探査完了に見た目上変更する(バックエンドには行かない、遷移エフェクト再生後に実際の値は更新）
                                break;
                            }

                            //フィールドミッション達成スイッチが無条件、かつ商品IDを指定していない場合はここでクエストを完了する
                            if (string.IsNullOrEmpty(mQuest.objectid)) {
                                iDisp( mQuest );
                            } else {
                                iEnable( mQuest );  //上記以外は有効表示にする
                            }
                            
                            // The map is registered as an effect object on both paths. While it
                            // stays an effect object, TargetIconObject skips its label setup.
                            objMng.instance.AddEffectObject(map, mQuest.objectid);
                        }
                    } else {
                        // An index of 0 means display only; any other index means the quest is
                        // received. This mirrors the clear_num[0] > 0 test in iReceivePreMission.
                        if (mQuest.clear_num[0] == 0) {
                            //挨拶の場合は直接表示状態のまま
                            iDisp(mQuest);

                        } else {
                            //挨拶以外の場合は受注しているか？
                            //	受注クエストとクエストの関連付けを変更する場合は「QuestMng.iReceivePreMission」を確認する事
                            iReceive(mQuest);
                        }
                    }
                }
            break;

        default:
            iDisp(mQuest);
            break;
        }
    }

    //=========================================
    //!	クエスト進捗確認
    //=========================================
    public bool GetProgressList( ref List<entityQuestUser> uQuestList, eQUEST_PROGRESS progress )
    {
        // Clearing first lets a list be reused, as the coroutine and ReceivePreMission do, and
        // still hold only the current matches.
        uQuestList.Clear();
        var dict = dbQuestUser.instance.Get();

        if (dict != null) {
            foreach (var item in dict.Values) {
                if (item.progress == progress) {
                    uQuestList.Add(item);
                }
            }

            // Sorting by master id with string.Compare, which is culture-sensitive, keeps the
            // processing order the same on every pass.
            uQuestList.Sort( (a,b) => {return string.Compare( a.mQuest.id, b.mQuest.id ); } );
            
            // The method returns true only when there is at least one match. A null dictionary
            // returns false and leaves the list empty.
            if (uQuestList.Count > 0) {
                return true;
            }
        }

        return false;
    }

	//=========================================
    //!	ミッション事前受注
    //=========================================
	public void ReceivePreMission( string objectId, int index=0 )
    {
        List<entityQuestUser>   uQuestList = new List<entityQuestUser>();

        //===============================
        //	利用可能なクエストを確認
        //===============================
        GetProgressList(ref uQuestList, eQUEST_PROGRESS.ENABLE);
        // Quests in ENABLE are handled first. iReceive moves each match to RECEIVE, so the DISP
        // query below cannot pick the same quest up a second time.
        iReceivePreMission(uQuestList, objectId, index);

        //===============================
        //	表示中のクエストを確認
        //===============================
        GetProgressList(ref uQuestList, eQUEST_PROGRESS.DISP);
        iReceivePreMission(uQuestList, objectId, index);
    }

    //=========================================
    //!	ミッション事前受注
    //=========================================
	void iReceivePreMission( List<entityQuestUser> uQuestList, string objectId, int index=0 )
    {
        // Only quests whose clear type is a mission are considered. Index 0, the display-only
        // case, is excluded by the clear_num check.
        foreach(var uQuest in uQuestList){
            eQUEST_CLEAR    type = (eQUEST_CLEAR)uQuest.mQuest.clear;
            if (type != eQUEST_CLEAR.CLEAR_MISSION) { continue; }

            //=========================================
            //!	受注目標
            //=========================================
            if (uQuest.mQuest.clear_num[0] > 0) {
                entityDungeon   mission = dbDungeon.instance.Get( uQuest.mQuest.clear_id[0], uQuest.mQuest.clear_num[0] );
                if (mission != null) {
                    // Field missions match on the route's end object only, and the index is
                    // ignored. Other missions must match both the object id and the index.
                    if (mission.type == eMISSION_TYPE.Field) {

                        //ミッションの開始場所を確認
                        if (mission.routeObjectIdE == objectId) {
                            //受注開始
                            iReceive(uQuest.mQuest);
                        }
                    } else {

                        //ミッションのObjectid確認
                        //	受注クエストとクエストの関連付けを変更する場合は「QuestMng.iChangeProgressDisp」を確認する事
                        if (mission.objectId == objectId && mission.index == index) {
                            //受注開始
                            iReceive(uQuest.mQuest);
                        }
                    }
                }
            }
        }
    }

    //=========================================
    //!	クエスト進捗処理(利用可)
    //=========================================
	void iEnable( entityQuest mQuest )
    {
        //--------------------------------------------
        //	クエスト表示情報を取得
        //--------------------------------------------
		entityQuestUser uQuest = dbQuestUser.instance.Get( mQuest.id );
        // iEnable only creates new entries. An existing entry keeps its progress, whatever it is.
        if (uQuest != null) { return; }

        //--------------------------------------------
        //	クエスト追加
        //--------------------------------------------
        dbQuestUser.instance.Add( mQuest, eQUEST_PROGRESS.ENABLE, eQUEST_NOTICE.RECEIVE );
	}

    //=========================================
    //!	クエスト進捗処理(表示ON)
    //=========================================
    void iDisp( entityQuest mQuest )
    {
        //--------------------------------------------
        //	クエスト表示情報を取得
        //--------------------------------------------
		entityQuestUser uQuest = dbQuestUser.instance.Get( mQuest.id );
        // New entries start at DISP. Lower progress is raised to DISP without calling AddDisp.
        // Progress already at DISP or beyond is never lowered and is only re-shown.
        if (uQuest == null) {
            uQuest = dbQuestUser.instance.Add( mQuest, eQUEST_PROGRESS.DISP, eQUEST_NOTICE.RECEIVE );
        } else if (uQuest.progress < eQUEST_PROGRESS.DISP) {
            uQuest.progress = eQUEST_PROGRESS.DISP;
        } else {
            //--------------------------------------------
            //	クエスト表示
            //--------------------------------------------
            dbQuestUser.instance.AddDisp( uQuest );
        }
    }

    //=========================================
    //!	クエスト進捗処理
    //=========================================
	void iReceive( entityQuest mQuest )
    {
		//=========================================
		//!	受注期間の確認
		//=========================================
		if (mQuest.isLimited == true){
			//-----------------------------------------
			//!	表示可能な表示パターンのIDを取得
			//-----------------------------------------
			List<entityQuestDispMast> wqdm = dbQuestDispMast.instance.GetWithinThePeriodId(mQuest.id);
			// A limited quest with no display pattern in its current period is not received.
			if (wqdm == null || wqdm.Count == 0) {
				//-----------------------------------------
				//!	受注期間外
				//-----------------------------------------
				return; 
			}
		}

        //--------------------------------------------
        //	クエスト表示情報を取得
        //--------------------------------------------
        entityQuestUser uQuest = dbQuestUser.instance.Get( mQuest.id );
		// There are three paths here. A new entry is created at RECEIVE. Lower progress is raised,
		// shown and followed by a route refresh. Progress already at RECEIVE or beyond is only
		// re-shown and returns before the callback and the server accept.
		if (uQuest == null) {
            uQuest = dbQuestUser.instance.Add( mQuest, eQUEST_PROGRESS.RECEIVE, eQUEST_NOTICE.RECEIVE );

		} else if (uQuest.progress < eQUEST_PROGRESS.RECEIVE) {
            uQuest.progress = eQUEST_PROGRESS.RECEIVE;  //「受注」状態
            
            //--------------------------------------------
            //	クエスト表示
            //--------------------------------------------
            dbQuestUser.instance.AddDisp( uQuest );

            //-----------------------------------------
            //	ルート更新
            //-----------------------------------------
            navRouteMng.instance.RefreshRoute();
        } else {
            //--------------------------------------------
            //	クエスト表示
            //--------------------------------------------
            dbQuestUser.instance.AddDisp( uQuest );

            //「受注」に関しては表示されていい
            return;
        }

        // Both a newly created entry and a raised entry reach this point, notify the listener, and
        // are then reported to the session with their current notice flags.
        CBQuest( eQUEST_PROGRESS.RECEIVE, uQuest.mQuest.id );
        
        //--------------------------------------------
        //	クエスト受注
        //--------------------------------------------
        SessionMng.instance.QuestAccept(mQuest.id, uQuest.notice );
	}

    //=========================================
    //!	クエスト進捗処理
    //=========================================
	void iAchieve( entityQuestUser uQuest )
    {
        // This guard makes achievement a one-time transition, so later passes skip the quest.
        if (uQuest.progress != eQUEST_PROGRESS.RECEIVE) { return; }

        uQuest.progress = eQUEST_PROGRESS.ACHIEVE;  //「達成」状態
        // The notice is OR-ed, so flags that were already set are kept in what the session
        // receives.
        uQuest.notice |= eQUEST_NOTICE.ACHIEVE;

        //--------------------------------------------
        //	クエスト達成
        //--------------------------------------------
        SessionMng.instance.QuestAchieve( null, uQuest.mQuest.id, uQuest.notice );

        //-----------------------------------------
        //	コールバック処理
        //-----------------------------------------
        CBQuest( uQuest.progress, uQuest.mQuest.id );

        //シナリオ側でトリガー発動
		ScenarioMng.instance.CallTrigger(Scenario.TRIGGER_TYPE.QUEST_ACHIEVEMENT, uQuest.mQuest.id);

        //称号カウント
        dbAchievementUser.instance.AddCount(eACHIEVEMENT_TYPE.DISCOVERY, 1);

        // The achievement counter is raised first, then synchronisation starts, so the sync
        // includes this count.
        dbAchievementUser.instance.StartSyncSorcialAchievement();
    }

    //=========================================
    //!	クエスト進捗処理
    //=========================================
	public void iComplete( entityQuestUser uQuest )
    {
        // Only quests in ACHIEVE can move to COMPLETE. A second call does nothing.
        if (uQuest.progress != eQUEST_PROGRESS.ACHIEVE) { return; }

        //-----------------------------------------
        //	クエスト終了
        //	※報酬処理はクエストUIが操作する
        //-----------------------------------------
        //報酬アイテムでの処理
        switch ((eQUEST_CLEAR)uQuest.mQuest.clear) {
        case eQUEST_CLEAR.DELIVERY_ITEM: //アイテム納品
            // Delivery quests consume the required items by adding a negative amount; for example,
            // clear_num 3 becomes AddItem(id, -3). Collection quests keep their items.
            for (int i = 0; i < uQuest.mQuest.clear_id.Count; i++) {
                //アイテムを消去
                dbUser.instance.AddItem(uQuest.mQuest.clear_id[i], -uQuest.mQuest.clear_num[i]);
            }
            break;
        }

        uQuest.progress = eQUEST_PROGRESS.COMPLETE; //「完了」状態
        // The notice is cleared before QuestClear, so the session receives NONE.
        uQuest.notice = eQUEST_NOTICE.NONE;

        //--------------------------------------------
        //	クエスト完了
        //--------------------------------------------
        SessionMng.instance.QuestClear( null,  uQuest.mQuest.id, uQuest.notice );

        //-----------------------------------------
        //	コールバック処理
        //-----------------------------------------
        CBQuest( uQuest.progress, uQuest.mQuest.id );
    }

    //=========================================
    //!	クエスト進捗処理
    //=========================================
	public void Complete( string questId )
    {
        // An unknown quest id is ignored silently.
        entityQuestUser uQuest = dbQuestUser.instance.Get(questId);
        if (uQuest != null) {
            iComplete( uQuest  );
        } else {
        }
    }
    
    //=========================================
    //!	コールバック関数登録
    //=========================================
    public void RegisterCallbackAchieve( CallbackQuest func )
    {
        // This replaces any earlier listener rather than adding to it. Passing null makes a later
        // progress coroutine wait again.
        m_cbQuest = func;
    }

    //=========================================
    //!	コールバック関数実行
    //=========================================
    public void CBQuest( eQUEST_PROGRESS progress, string questid )
    {
        // Without a listener, the notification is dropped.
        if (m_cbQuest != null) {
            m_cbQuest( progress, questid );
        } else {
        }
    }

    //=========================================
    //!	クエスト受注数取得
    //=========================================
	public int CountReceive( eQUEST_CATEGORY category )
    {
        return 0;
    }

    //=========================================
    //!	クエスト達成数取得
    //=========================================
	public int CountAchieve( eQUEST_CATEGORY category )
    {
        return 0;
    }

    //=========================================
    //!	クエスト通知数取得
    //=========================================
    public int CountNotice()
    {
        return 0;
    }

    //=========================================
    //!	カテゴリーごとのクエスト通知数取得
    //=========================================
    public int CountNotice(eQUEST_CATEGORY category)
    {
        return 0;
    }

    //=========================================
    //!	クエスト受注数取得
    //=========================================
	public int CountReceive()
    {
        return 0;
    }

    //=========================================
    //!	クエスト達成数取得
    //=========================================
	public int CountAchieve()
    {
        return 0;
    }

    //=========================================
    //!	特定のクエストで表示しているクエスト達を取得
    //=========================================
    public entityQuest[] GetDispQuests(string questId)
    {
        // GetDispQuests collects master quests with clear type 9 whose first display prerequisite
        // is questId. It returns null rather than an empty array when nothing matches.
        var dict = dbQuest.instance.Get();
        if (dict != null)
        {
            var questList = new List<entityQuest>();
            foreach (var kv in dict)
            {
                var v = kv.Value;
                if (v == null) continue;
                if (v.clear == 9 /* クリア条件:挨拶 */ && v.disp_id[0] == questId)
                {
                    questList.Add(v);
                }
            }

            if (0 < questList.Count)
            {
                return questList.ToArray();
            }
        }

        return null;
    }

    //=========================================
    //!	特定のクエスト達が表示しているobject達を取得;
    //=========================================
    public List<string> GetDispQuestObjects(string questId)
    {
        // When no display quest exists, the method returns null and the lookup of the quest's own
        // object below never runs.
        var dispQuests = GetDispQuests(questId);
        if (dispQuests == null) return null;
        var objIds = new List<string>();
        foreach (var dispQuest in dispQuests)
        {
            var id = dispQuest.clear_id[0];
            var num = dispQuest.clear_num[0];
            // Only display quests aimed at the field-mission object contribute map ids, with the
            // route end added before the route start. The list is not de-duplicated.
            if (id == GAMEDEFINE.FIELDMISSION_OBJECT_ID)
            {
                var mission = dbDungeon.instance.Get(id, num);
                if (mission != null) {
                    var map = dbObjMap.instance.Get(mission.routeObjectIdE);
                    if (map != null) {
                        objIds.Add(map.id);
                    }
                    map = dbObjMap.instance.Get(mission.routeObjectIdS);
                    if (map != null) {
                        objIds.Add(map.id);
                    }
                }
            }
        }

        // The quest's own first clear id is added last, but only when it resolves to a map object.
        var quest = dbQuest.instance.Get(questId);
        if (quest != null)
        {
            var map = dbObjMap.instance.Get(quest.clear_id[0]);
            if (map != null) {
                objIds.Add(map.id);
            }
        }

        return objIds;
    }

    public void StartTargetIcon() {
        // Every call starts a separate coroutine, so overlapping calls run concurrently.
        StartCoroutine( CoroutineTargetIcon() );
    }

    //!	ターゲットアイコンコルーチン
    IEnumerator CoroutineTargetIcon()
    {
        while (dbObjMap.instance.IsValid() == false) {
            yield return null;
        }

        List<objMap>    list = new List<objMap>();
        objMap map = null;

        list.Clear();
        // Only maps with the four listed label kinds are collected. All other kinds skip the Add
        // through continue.
        for (int i = 0; i < dbObjMap.instance.Count(); i++) {
            map = dbObjMap.instance.Get(i);

            switch ((eLABELKIND)map.labelkind) {
            case eLABELKIND.MISSION:        //特殊
            case eLABELKIND.GOLD:           //特殊
            case eLABELKIND.PRESENT:        //特殊
            case eLABELKIND.TUTORIAL:       //特殊
                break;
            default:
                continue;
            }

            list.Add(map);
        }

        // After one frame, icons are refreshed one map per frame, which spreads the work across
        // frames.
        yield return null;

        for (int i = 0; i < list.Count; i++) {
            TargetIconObject(list[i]);
            yield return null;
        }
    }

    //=========================================
    //!	ターゲットアイコン
    //=========================================
    public void TargetIconObject(objMap map)
    {
        if(map == null) { return; }

        // The icon is recomputed even for maps in an effect. Only the label setup is skipped for
        // those maps.
        map.targetIcon = InitTargetIcon(map);
        
        //エフェクト中の物は処理しないように変更
        if (objMng.instance.IsEffectObject(map)) { return; }

        //---------------------------------
        //	空間ラベルの設定
        //---------------------------------
        objUnit objUnit = null;
        objUnit = objMng.instance.GetUnit(map.id);
        if (objUnit != null) {
            // The label is built from the map's current discovery value, which iChangeProgressDisp
            // may have advanced.
            objUnit.SetupLabel( (eDISCOVERY)map.discovery, false );
        }
    }

    //=========================================
    //!	進行中のクエストに存在するアイコン設定
    //=========================================
    public eTARGETICON InitTargetIcon(objMap map)
    {
        eTARGETICON ret = eTARGETICON.NONE;
        //取得したことのあるアイテムの場合はない
        if (map.targetIcon == eTARGETICON.GET_ITEM) { return eTARGETICON.GET_ITEM; }

        entityRank      mRank = dbRank.instance.GetRank( dbUser.instance.CountItem("ITMG0004") );

        List<entityDungeon> missionList = null;
        //ミッションの場合は残ミッション数を調べる。
        if ((int)map.discovery == (int)eDISCOVERY.CLEAR && dbDungeon.instance.Is(map.id)) {

            missionList = dbDungeon.instance.Get(map.id, true);
            if (missionList != null) {
                map.missionNew = false;
                map.missionClear = true;
                map.missionComplete = true;
                map.missionLock = 0;

                // Missions are visited in list order. Up to the player rank, the first mission
                // with clear_count 0 clears missionClear and stops the loop, and any target
                // progress other than 2 clears missionComplete. The first mission above the rank
                // records its rank as the lock and stops the loop. For example, with player rank 3
                // and cleared missions of ranks 1, 2 and 5, missionLock becomes 5.
                foreach (var mission in missionList) {
                    //ランク以下
                    if (mission.rank <= mRank.rank) {
                        if (mission.IsNotice(1)/*	1: ミッションが開放 / Mission is open	*/) {
                            map.missionNew = true;   //新規ミッション有
                        }

                        if (mission.clear_count == 0) {   //ノーマルミッション未
                            map.missionClear = false;
                            break;
                        }

                        //未達アイテムが一つでもあればクリアではない
                        foreach (int item in mission.missionTargetsProgress) {
                            //クリア以外は完了ではない
                            if (item != 2) {
                                map.missionComplete = false; 
                            }
                        }

                    } else if (map.missionLock == 0) {//低い方のランク
                        map.missionLock = mission.rank; 
                        map.missionClear = false;    //ミッションがロックされているとノーマルクリアにならない
                        map.missionComplete = false; 
                        break;
                    }
                }
            }
        }

        var dict = dbQuestUser.instance.Get();

        //進行中のクエスト
        if (dict != null) {
            // Only DISP or RECEIVE mission quests affect the icon, through two separate matches.
            // The first is a normal mission on this map, checked only when missionList was loaded
            // above. The second is the quest's mission ending at this map.
            foreach (var uQuest in dict.Values) {
                switch (uQuest.progress) {
                case eQUEST_PROGRESS.DISP:
                case eQUEST_PROGRESS.RECEIVE:
                    switch ((eQUEST_CLEAR)uQuest.mQuest.clear) {
                    case eQUEST_CLEAR.CLEAR_MISSION:  // clear_id mission(s) Clear / 指定ミッション達成
                        if (missionList != null) {
                            foreach (var mission in missionList) {
                                if (mission.type != eMISSION_TYPE.Normal) { continue; }

                                //クリア条件 と ミッションID が正しければ設定
                                if (mission.objectId == uQuest.mQuest.clear_id[0] && mission.index == uQuest.mQuest.clear_num[0]) {
                                    ret = SetTargetIcon(ret, CategoryToTargetIcon((eQUEST_CATEGORY)uQuest.mQuest.category));
                                }
                            }
                        }

                        //クエスト
                        entityDungeon questMission = dbDungeon.instance.Get( uQuest.mQuest.clear_id[0], uQuest.mQuest.clear_num[0] );
                        if (questMission != null) {

                            //ターゲット確認
                            if (questMission.routeObjectIdE == map.id) {
                                ret = SetTargetIcon(ret, CategoryToTargetIcon((eQUEST_CATEGORY)uQuest.mQuest.category));
                            }
                        }
                        break;  
                    }
                    break;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// This merges icons by priority. From NONE, the next icon is taken. MISSION_N is always kept.
    /// MISSION_SUB yields only to N. MISSION_EVENT yields to N or SUB. MISSION_M yields to N, SUB
    /// or EVENT. Any other previous value is kept. For example, SUB followed by N gives N.
    /// </summary>
    private eTARGETICON SetTargetIcon( eTARGETICON prev, eTARGETICON next )
    {
        eTARGETICON ret = prev;
        switch (prev) {
        case eTARGETICON.NONE:
            if (next == eTARGETICON.MISSION_N) {
                ret = next;
            } else {
                ret = next;
            }
            break;

        case eTARGETICON.MISSION_N:
            break;
        
        case eTARGETICON.MISSION_SUB:
            if (next == eTARGETICON.MISSION_N) {
                ret = next;
            }
            break;
        
        case eTARGETICON.MISSION_EVENT:
            switch (next) {
            case eTARGETICON.MISSION_N:
                ret = next;
                break;
            case eTARGETICON.MISSION_SUB:
                ret = next;
                break;
            }
            break;
        
        case eTARGETICON.MISSION_M:
            switch (next) {
            case eTARGETICON.MISSION_N:
                ret = next;
                break;
            case eTARGETICON.MISSION_SUB:
            case eTARGETICON.MISSION_EVENT:
                ret = next;
                break;
            }
            break;
        }
        
        return ret;
    }

    /// <summary>
    /// Categories that are not listed fall back to MISSION_N.
    /// </summary>
    private eTARGETICON CategoryToTargetIcon(eQUEST_CATEGORY category)
    {
        switch (category) {
        case eQUEST_CATEGORY.SCENARIO:     return eTARGETICON.MISSION_N;

        case eQUEST_CATEGORY.SUB:
        case eQUEST_CATEGORY.MULTI_BASIC:   return eTARGETICON.MISSION_S;

        case eQUEST_CATEGORY.EVENT:
        case eQUEST_CATEGORY.MULTI_EVENT:   return eTARGETICON.MISSION_E;
        }

        return eTARGETICON.MISSION_N;
    }

    public entityQuest GetQuestFromMission(string objectId, int index)
    {
        // This returns the first match in dictionary enumeration order, or null when none of the
        // type-9 quests targets this object and index.
        foreach (entityQuest quest in dbQuest.instance.Get().Values)
        {
            if (quest.clear == 9 //クリア条件 挨拶
            && quest.clear_id[0] == objectId
            && quest.clear_num[0] == index)
            {
                return quest;
            }
        }
        return null;
    }

    public bool IsRouteFromMission(string objectId, int index)
    {
        // The method returns true if any matching quest has a user entry at DISP or beyond.
        foreach (entityQuest quest in dbQuest.instance.Get().Values)
        {
            if (quest.clear == 9 //クリア条件 挨拶
            && quest.clear_id[0] == objectId
            && quest.clear_num[0] == index)
            {
                var uquest = dbQuestUser.instance.Get(quest.id);
                if (uquest != null && eQUEST_PROGRESS.DISP <= uquest.progress)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
