/*
 -探索データ管理クラス





*/

#define EARTH_RESUME

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//セッションデータ
public class SessionData_Mission {
    //イベント情報
    public class EventData {
        /// <summary>
        /// Item or treasure-box id for one event, taken from the server's end-of-encounter item in
        /// SetEndEncounter.
        /// </summary>
        public string		itemId;
        public int			num;
		/// <summary>
		/// The field path and the dungeon path both create one of these per finished encounter and
		/// store it at the next slot of eventDatas.
		/// </summary>
		public EventData(string itemId, int num) {
			this.itemId = itemId;
			this.num    = num;
		}
    }

    //サーバーから受け取った個数の結構でなかったときの、アイテム
    public class ServerItem {
        /// <summary>
        /// Raw item list converted from the dungeon goal reward. It may be null or empty, so read
        /// isExist before indexing it.
        /// </summary>
        public commMissionItem[] itemArr;
        public ServerItem(    commMissionItem[] itemArr) {
			this.itemArr = itemArr;
		}
        /// <summary>
        /// True only when the array is non-null and holds at least one element. For example, a
        /// reward whose target list converted to an empty array gives false, the same as a null
        /// array.
        /// </summary>
        public bool isExist {
            get {
                if( itemArr != null && 0 < itemArr.Length ) {
                    return true;
                }
                return false;
            }
        }
    }

	//探索終了を通知するのが2箇所あるので一箇所で保持するように
    public SessionData_Mission.EventData[]          eventDatas;                             //イベントごとのデータ
	/// <summary>
	/// Written by cb_ExplorationFieldGoal or ExplorationDungeonGoal__. After the dungeon goal, its
	/// leaderBounus can be replaced by the friend result's bonus list.
	/// </summary>
	public commMissionReward						rewardResult;							//探索終了時の結果

	/// <summary>
	/// Key passed to SubPartyMng.Get and dbProgressDetails.Get, so every save-data and
	/// progress-detail update in this class targets this sub party.
	/// </summary>
	int partyNum;									//サブパーティ番号

    //▽排出予定アイテムの結果の値が、排出予定数ではない個数だったとき↓
    public ServerItem                               missionTargetAllCompleteItem { get; private set; }                    //全クリア排出予定のないアイテム
    /// <summary>
    /// Set only in ExplorationDungeonGoal__, and only when the reward's list is non-null. Otherwise
    /// it keeps its previous value, which is null until the first dungeon goal.
    /// </summary>
    public ServerItem                               missionTargetItems { get; private set; }                              //クリア排出予定のないアイテム
    //△排出予定アイテムの結果の値が、排出予定数ではない個数だったとき


	int dungeonType;								//探索の種類
	public int resultGold = -1;						// 獲得ゴールド
	
	/// <summary>
	/// First-write-wins: each start call assigns it only while it is still null, so a later start
	/// in the same session keeps the first location.
	/// </summary>
	string					saveDungeonObjectId;			//探索場所、中断復帰時に使う
	/// <summary>
	/// Zero counts as unset, so a stored index of 0 is overwritten by whatever index the next start
	/// call passes.
	/// </summary>
	int						saveDungeonIndex;				//探索場所の詳細示す番号
	/// <summary>
	/// Filled by the field and dungeon start calls only; API_ExplorationMultiStart has no support
	/// user and leaves it as it was.
	/// </summary>
	string					saveSupportUserCode;			//サポートユーザーコード

    /// <summary>
    /// Sets -1 sentinels so that no event has been recorded and no progress id is known. With
    /// progressId at -1, both start-completion properties read false until a start response
    /// arrives.
    /// </summary>
    public SessionData_Mission(int partyNum, int dungeonType) {
        this.partyNum = partyNum;
		this.dungeonType = dungeonType;

        //Field start/finish
        eventCount                          = -1;
        // -1 makes the first SetEndEncounter pre-increment to index 0. It also makes
        // CurrentRegularDetail match no entry until an event is recorded.
        currentEventIdx                     = -1;
        // A negative value means no start response has been accepted yet.
        // isFinishExplorationFieldStart and isFinishExplorationDungeonStart both test progressId
        // >= 0.
        progressId                          = -1;
        // Encounter counter starts at 0, so the first end-of-encounter request sends 1 as the
        // encounter number.
        encounterNo                         = 0;                                    // 探索イベント番号
        // The encounter result starts as Win, and every begin and end path below resets it to Win
        // again.
        encounterStatus						= (int)ENCOUNTER_STATUS.Win;
    }

   //探索開始のAPI通信が成功したか
   public bool isFinishExplorationFieldStart {
        // Derived from progressId rather than stored. It turns true when cb_ExplorationFieldStart,
        // ExplorationFieldStart__ or any other writer sets a non-negative id.
        get { return progressId >= 0 ? true : false; }
    }

   //フィールドで探索イベント開始時のAPI通信を完了したからどうか
   public bool isFinishExplorationFieldEndencounter {
        // Reset to false when API_ExplorationFieldEndencounter begins and set true at the end of
        // cb_ExplorationFieldEndEncounter. If the call returns early because the event limit was
        // passed, it stays false.
        get;private set;
    }

   //フィールドで探索終了時のAPI通信を完了したからどうか
   public bool isFinishExplorationFieldGoal {
        // False while the field goal request is outstanding; cb_ExplorationFieldGoal sets it true
        // after matching the server drops to progress details.
        get;private set;
    }

   //フィールドで探索全滅時のAPI通信を完了したからどうか
   public bool isFinishExplorationFieldWipeout {
        // False during the wipeout request; set true by cb_ExplorationFieldWipeout after the
        // resume party has been saved with isAllDead.
        get;private set;
    }

   //フィールドで探索中断時のAPI通信を完了したからどうか
   public bool isFinishExplorationFieldGiveup {
        // Set true by cb_ExplorationFieldGiveup. That callback is also invoked directly when the
        // start had failed, so no server call is needed for it to become true.
        get;private set;
    }

   //フィールドで探索全員戦闘不能で終了するときのAPI通信を完了したからどうか
   public bool isFinishExplorationFieldReturnalive {
        // Reset by API_ExplorationFieldReturnalive and set true by its callback.
        get;private set;
    }

   //
   //ダンジョン
   //

   //ダンジョンスタートのと通信が完了したかどうか
   public bool isFinishExplorationDungeonStart {
        // Reads the same progressId test as isFinishExplorationFieldStart, so the two properties
        // cannot tell a field start from a dungeon start.
        get { return progressId >= 0 ? true : false; }
    }

   //戦闘ビリビリのAPIが処理したかどうか
   public bool isFinishExplorationDungeonBeginencounter {
        // Becomes true synchronously: both dungeon and multi begin-encounter paths read stored
        // start data instead of waiting on a server response.
        get;private set;
    }

   //戦闘特性のAPIが処理が完了したかどうか
   public bool isFinishExplorationDungeonEndencounter {
        // Shared by the solo dungeon and the multi end-encounter calls.
        // ExplorationDungeonEndEncounter__ sets it true, including when the sub party cannot be
        // found.
        get;private set;
    }

   //ダンジョンをクリアを確定するAPIが処理が完了したかどうか
   public bool isFinishExplorationDungeonGoal {
        // Set true by cb_ExplorationDungeonGoal and also by ExplorationMultiFinishGoal.
        // API_ExplorationMultiGoal and its child variant reset it to false.
        get;private set;
    }

   //ダンジョンの報酬獲得のAPIが処理が完了したかどうか
   public bool isFinishExplorationMultiGetIncentive {
        // Set true only by ExplorationMultiFinishGetIncentive, not by the incentive response
        // itself; both multi goal calls reset it.
        get;private set;
    }

   //ダンジョンを全滅させたAPIが処理が完了したかどうか
   public bool isFinishExplorationDungeonWipeout {
        // Also reset by the multi wipeout calls. Those share cb_ExplorationDungeonWipeout, so
        // either path sets it true.
        get;private set;
    }

   //ダンジョンを中断したAPIが処理が完了したかどうか
   public bool isFinishExplorationDungeonGiveup {
        // Reset by both API_ExplorationDungeonGiveup and API_ExplorationMultiMissionGiveup, which
        // share the same callback.
        get;private set;
    }
    //ダンジョンを中断完了したAPIが処理が完了したかどうか
    public bool isFinishExplorationMultiGiveup {
        // Set true only by cb_ExplorationMultiGiveup, the callback of API_ExplorationMultiGiveup.
        get;
        private set;
    }
   //ダンジョンを全員戦闘不能のAPIが処理が完了したかどうか
   public bool isFinishExplorationDungeonReturnalive {
        // Reset by the dungeon and multi return-alive calls, which share
        // cb_ExplorationDungeonReturnalive.
        get;private set;
    }

    //マルチ探索開始のAPIが処理が完了したかどうか
    public bool isFinishExplorationMultiMissionStart {
        // Set true only on a successful multi mission start response. An error response leaves it
        // unchanged.
        get;
        private set;
    }

   //探索イベントが発生する回数
   public int eventCount {
        // Written only through SetEventCount. It is the upper bound against which both encounter
        // counters are checked before any begin or end request proceeds.
        get;private set;
   }

   //探索イベントの現在（どのイベントか）位置
   public int currentEventIdx {
        // Index of the latest recorded event in eventDatas. CurrentRegularDetail also uses it as
        // the ordinal of the matching regular progress detail.
        get;set;
    }

   //APIをたたいて返ってくる探索を管理する番号、これがないと何かAPIをたたけない
   public long progressId {
        // Sent with every request after the start; it reads -1 until a start response or a setter
        // supplies a value.
        get;set;
    }

   //探索の戦闘番号を数える番号
   public int encounterNo {
        // Number of finished encounters. It is incremented by each end-encounter callback and used
        // both as an index into commDungeonStartData.encounters and, plus one, as the next
        // encounter number sent to the server.
        get;set;
    }

   //探索イベント（戦闘　frendbattleなど）の勝ち負け
   public int encounterStatus {
        // Every begin and end path in this class writes only Win here.
        get;set;
    }

   //探索がダンジョンかどうか
   public bool isDungeon {
        // Compares the constructor's dungeonType with eMISSION_TYPE.DUNGEON; any other type counts
        // as field.
        get {return dungeonType == (int)eMISSION_TYPE.DUNGEON;}
   }

   //探索でサポートユーザーが探索に行ったかどうか
   public bool isDiscovery {
        get;set;
   }

   //戦闘前通知の回数
    int						countBeginencounter;

   //戦闘後（結果）通知の回数
    int						countEndencounter;

   //ダンジョンスタートのAPI時にもらった情報
   [NonSerialized]public SessionUtil.commDungeonStart			commDungeonStartData;

   //ダンジョン戦闘時の情報
    public SessionUtil.commDungeonBeginencounter	commDungeonBattleData;

	//ダンジョンの戦闘情報
	public string							dungeonBattleEnemyTeamId;

   //探索イベント発生回数
   public void SetEventCount(int eventCount) {
       // Only the count and the array are replaced; currentEventIdx and both encounter counters
       // keep their current values.
       this.eventCount = eventCount;
       // Allocates eventCount empty slots. Earlier event data is discarded, and each slot stays
       // null until SetEndEncounter fills it in order.
       eventDatas = new SessionData_Mission.EventData[eventCount];
   }

   //戦闘前の通知カウントアップ
   public void IncBeginCounter() {
       // Raises the begin count without the pairing checks that
       // API_ExplorationDungeonBeginencounter applies.
       countBeginencounter++;
   }

   //戦闘後のデータを作ります
    void SetEndEncounter(string treasureBox, int num) {
        // The index is pre-incremented, so events fill slots 0, 1, 2 in order. For example, with
        // eventCount 3 the third result goes to index 2; a fourth would fall outside the array,
        // which the eventCount checks before each request are meant to keep from happening.
        eventDatas[++currentEventIdx] = new SessionData_Mission.EventData(treasureBox, num);
    }

    //フィールドの宝箱位置を決めるときの探索が進んだかの判断するために利用する
    entityProgressDetails CurrentRegularDetail(List<entityProgressDetails> details) {
        // Finds the currentEventIdx-th regular detail, counting from 0 and skipping nulls and
        // non-regular entries.
        int count = details.Count;
        int regularIdx = 0;
        for (int i = 0;i<count;i++) {
            var d = details[i];
            // Only non-null entries whose IsRegularData is true advance regularIdx. Example: for
            // [regular, null, other, regular] with currentEventIdx 1, the first regular entry
            // gives 0, and the entry at position 3 gives 1 and is returned.
            if (d != null && d.IsRegularData()) {
                if (currentEventIdx == regularIdx) {
                    return d;
                }
                ++regularIdx;
            }
        }
        // Null when fewer regular details exist than currentEventIdx + 1, or when currentEventIdx
        // is still -1. Callers then skip the detail update.
        return null;
    }


    //========================
    // API 
    //========================
	//フィールド探索開始
	public void API_ExplorationFieldStart( string dungeonObjectId, int dungeonIndex, string supportUserCode, List<infoItem> baggageItems, string myselfCooking, string partyStatus, bool isFriend, bool isRideVehicle) {
		// Resets the encounter number and result before the request, so a restarted field mission
		// numbers its encounters from 1 again.
		encounterNo							= 0;
		encounterStatus						=(int)ENCOUNTER_STATUS.Win;
		// Each saved restart value is written only while still unset (null for the strings, 0 for
		// the index), so the first start's location is kept.
		if (saveDungeonObjectId == null) {
			saveDungeonObjectId = dungeonObjectId;
		}
		if (saveSupportUserCode == null) {
			saveSupportUserCode = supportUserCode;
		}
		if (saveDungeonIndex == 0) {
			saveDungeonIndex = dungeonIndex;
		}
		// The vehicle flag is sent as 1 or 0. The response is handled by cb_ExplorationFieldStart,
		// which sets progressId.
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationFieldStart( new CBCommData(cb_ExplorationFieldStart), 
            dungeonObjectId, dungeonIndex, supportUserCode, baggageItems, myselfCooking, partyStatus, isFriend, isRideVehicle ? 1 : 0);    
	}

	//フィールド探索イベント開始
	public void API_ExplorationFieldEndencounter(int eventAppearType, string enemyTeamId, List<infoItem> useItemList, string partyStatus, List<string> defeatedEnemy, List<commMonsterIdCnt> additionalMonster, bool isBoss) {
        // Cleared first so a poller sees the encounter as pending, even when the early return
        // below leaves it false.
        isFinishExplorationFieldEndencounter = false;
        // The counter is incremented before the bound check. Example: with eventCount 3, the
        // fourth call makes countEndencounter 4 and returns without a request or callback.
        ++countEndencounter;
        if (countEndencounter > eventCount) {
            return;
        }

		// An empty monster list is sent as null; only a non-empty list is forwarded.
		List<commMonsterIdCnt> addMonster = null;
		if( (additionalMonster != null) && (0 < additionalMonster.Count) ) {
			addMonster = additionalMonster;
		}

        // No next-team id is chosen on the client here, so the request always carries null.
        string nextTeamId = null;
        // The server receives the 1-based number of the encounter just finished, or 99 for the
        // boss. Example: after two finished encounters, encounterNo is 2 and 3 is sent.
        var next = encounterNo+1;
        if (isBoss) {
            next = 99;
        }
        // When the start had failed, the callback runs at once with null data. encounterNo still
        // advances and resume data is still saved, but no item is recorded.
        if(SingletonMonoBehaviour<SubPartyMng>.instance.m_isErrorOnStart) {
            cb_ExplorationFieldEndEncounter(null);
            return;
		}
		// The response goes to cb_ExplorationFieldEndEncounter, which records the item and sets
		// the completion flag.
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationFieldEndencounter( 
            new CBCommData(cb_ExplorationFieldEndEncounter), 
            progressId, next, eventAppearType, enemyTeamId, useItemList, partyStatus, false, defeatedEnemy, addMonster, nextTeamId );           
	}

	//フィールド探索終了
	public void API_ExplorationFieldGoal(List<long> characterAliveList, int isVehicle) {
		// Cleared before the request; cb_ExplorationFieldGoal sets it true after the drop
		// matching.
		isFinishExplorationFieldGoal		= false;
		// characterAliveList and isVehicle are passed through unchanged with the current
		// progressId.
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationFieldGoal( new CBCommData(cb_ExplorationFieldGoal), progressId, characterAliveList, isVehicle );        
	}

	//全員戦闘不能で探索終了
	public void API_ExplorationFieldWipeout(string battleLog) {
		// Cleared before the request so the wipeout is reported as pending until the callback
		// saves the resume party.
		isFinishExplorationFieldWipeout		= false;
		// Sends encounterNo + 1, the number of the encounter in which the party fell.
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationFieldWipeout( new CBCommData(cb_ExplorationFieldWipeout), progressId, battleLog, encounterNo+1);       
	}

	//探索中断
	public void API_ExplorationFieldGiveup() {
        // Error path: cb_ExplorationFieldGiveup is called directly and sets the flag true without
        // a server round trip.
        if(SingletonMonoBehaviour<SubPartyMng>.instance.m_isErrorOnStart) {
            cb_ExplorationFieldGiveup(null);
            return;
		}        
		// Reached only when the start succeeded; the flag is cleared right before the real
		// request.
		isFinishExplorationFieldGiveup		= false;
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationFieldGiveup( new CBCommData(cb_ExplorationFieldGiveup), progressId);         
	}

	//全員戦闘不能で探索終了
	public CommData API_ExplorationFieldReturnalive(string partyStatus) {
		// Returns the CommData handle from SessionMng so the caller can observe the request, while
		// the flag tracks its completion.
		isFinishExplorationFieldReturnalive		= false;
        return SingletonMonoBehaviour<SessionMng>.instance.ExplorationFieldReturnalive( new CBCommData(cb_ExplorationFieldReturnalive), progressId, partyStatus, encounterNo+1);         
	}

	//
	//探索フィールド
	//


	//探索スタート時のレスポンス
	void cb_ExplorationFieldStart(CommData data) {
        // A null response returns before progressId is set, so isFinishExplorationFieldStart stays
        // false.
        if( data == null ) {
            return;    
        }
        // An error response is handed to SubPartyMng.ErrorOnStart, and progressId stays -1.
        if( data.handling ) {
            SingletonMonoBehaviour<SubPartyMng>.instance.ErrorOnStart(data.response);
            return;
        }
        // Stamina is charged only when a mission entity exists.
        if (SingletonMonoBehaviour<nguiMng>.instance.missionEntity != null) {
            // Charged when the session is not multi, or when it is multi and this client is the
            // story leader, so other members of a multi party are not charged.
            if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() ||
                 (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsStoryLeader())) {
                    SingletonMonoBehaviour<Scene>.instance.SubStamina(SingletonMonoBehaviour<nguiMng>.instance.missionEntity.stamina);
            }
        } else {
            // 一度探索に入り、中断復帰した後に探索完了後、ここに到達してしまう
        }
		// Reset again on the response, so encounter numbering restarts at 0 even if something
		// changed it between request and response.
		encounterNo							= 0;
		encounterStatus						=(int)ENCOUNTER_STATUS.Win;

        // Parses the response into a progress id. Once it is non-negative,
        // isFinishExplorationFieldStart turns true and later requests can carry it.
        ExplorationFieldStart__(SessionUtil.JsonToExplorationFieldStart(data));
	}

    /// <summary>
    /// Sets progressId without any request, and through it the start-completion properties.
    /// </summary>
    public void ExplorationFieldStart__(long data) {
        progressId                          = data;
    }

    //探索データ初期値
    public void ResetSessionData(int eventCount) {
        // Only resizes and clears eventDatas; currentEventIdx and the encounter counters are left
        // as they are.
        SetEventCount(eventCount);
    }

	//フィールド探索途中のバトル終了レスポンス
	void cb_ExplorationFieldEndEncounter(CommData data) {
		// Advanced before the null check, so the error path's null call still moves to the next
		// encounter number.
		encounterNo++;
		encounterStatus							= (int)ENCOUNTER_STATUS.Win;

		// Save data of this sub party; it is used for scene updates and for the resume save at the
		// end.
		SubParty save = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);

	   	if( data != null ) {
	   		// Parses the dropped item and appends it to eventDatas at currentEventIdx + 1.
	   		commMissionItem item				= SessionUtil.JsonToExplorationFieldEndencounter(data);
            SetEndEncounter(item.itemId, item.itemCnt);

	        // Reads back the slot just written, so itemId and itemNum are the response's item id
	        // and count.
	        string itemId						= eventDatas[currentEventIdx].itemId;
	        int itemNum							= eventDatas[currentEventIdx].num;

	        List<entityProgressDetails> pd		= SingletonMonoBehaviour<dbProgressDetails>.instance.Get(partyNum);

            // The progress detail for this event is the regular detail at the same ordinal as
            // currentEventIdx.
            entityProgressDetails detail = CurrentRegularDetail(pd);
            if (detail != null) {
                // A box id goes to treasureBoxId and clears itemid1; any other id goes to itemid1
                // and clears treasureBoxId. The count is stored in itemnum1 in both cases.
                if (Earth.Item.IsBox(itemId)) {
                    detail.treasureBoxId    = itemId;
                    detail.itemid1          = null;
                    detail.itemnum1         = itemNum;
                } else {
                    detail.treasureBoxId    = null;
                    detail.itemid1          = itemId;
                    detail.itemnum1         = itemNum;
                }
                // The rarity from the response is copied whether the item is a box or not.
                detail.rareItem = item.rare;
                //▽実際に探索で見つけたと時点の探索アイテムをシーンに保存する↓
                SubScene scene = save.GetScene(detail.timespan);
                if (scene != null) {
                    scene.UpdateItem(detail);
                }
                //△実際に探索で見つけたと時点の探索アイテムをシーンに保存する↑
            }
        }

        //探索再開シーンを更新する
        save.SaveResumeData(save.sceneIndex + 1, SubResumeParty.Timing.AfterBattle, true);

        // Set after the resume save, so a poller that sees true can rely on the resume data
        // already pointing past this battle.
        isFinishExplorationFieldEndencounter      = true;
	}

	//探索ゴール後のレスポンス
	void cb_ExplorationFieldGoal(CommData data) {
		//サーバーの結果のデータをため込んでおく
		rewardResult = SessionUtil.JsonToExplorationFieldGoal(data);
		//▽宝箱位置を決める処理↓
		//探索をフェールドで行ったときの宝箱位置の決め方を処理
		//サーバーから受け取ったドロップアイテムを根拠のも、宝箱に入っているアイテムを上書きしていく
		//サーバーから受け取ったアイテムを一つずつ宝箱のEventIDと比較しデータを整理していく。
		string PDNullErrorMessage = "探索のProgressDetail取得に失敗しました。";
		// If the progress details for this party are missing, drop matching is skipped, but
		// rewardResult is already stored and the flag is still set.
		List<entityProgressDetails> pd = SingletonMonoBehaviour<dbProgressDetails>.instance.Get(partyNum);
		if( pd != null ) {
			// Each server drop item is matched against the progress details one by one.
			int dropNum				= rewardResult.dropItems.Count;
            int pdCounpt			= pd.Count;

			PDNullErrorMessage		= "■探索完了API出力■\n";
			PDNullErrorMessage		= PDNullErrorMessage + "探索中に起こったイベントの数 : " + pdCounpt + "\n";

			//サーバーから受け取ったアイテムを一つずつ宝箱のEventIDと比較しデータを整理していく。
			for( int i = 0; i < dropNum; i++ ) {
				//サーバーから送られた経過を一つずつ見る
				commMissionItem		SensItem		= rewardResult.dropItems[i];
				//バトルと宝箱は、サーバーから送られたドロップアイテムを比較して値を代入していくので、それ以外を問答無用でクリアしておく。
				entityProgressDetails	ReSetItem	= null;
				//宝箱番号を数え上げる
				int					ReSetItemCount	= 1;
				// Counts only CHEST and BATTLE details from 1 and stops at the first whose count
				// equals the drop's encounterNo. Example: types [BATTLE, MOVE, CHEST] and
				// encounterNo 2 select the CHEST at index 2.
				for( int j = 0; j < pdCounpt; j++ ) {
					//宝箱は上書きされるのでバトルと宝箱のみ比較する
					entityProgressDetails NoT		= pd[j];					
					if( NoT != null ) {
						// Details of any other type neither match nor advance ReSetItemCount.
						if( NoT.type == (int)TIMESPAN.CHEST || NoT.type == (int)TIMESPAN.BATTLE) {	
							//イベント内のバトル又は宝箱なら通過
							if( ReSetItemCount == SensItem.encounterNo || ( SensItem.encounterNo == 99 && NoT.eventid == GAMEDEFINE.dungeonMissionBossEventId)) {
		                        //イベントから見つけた宝箱番号とサーバーから送られてきた番号が一緒だったら、中断履歴から受け取っていた、宝箱が入っているアイテム群と同じものを見つけたから、中断履歴を更新する
                                ReSetItem		= NoT;
                                // Only the first matching detail receives the drop.
                                break;
							}
							// Advanced only for CHEST or BATTLE details that did not match.
							ReSetItemCount++;
						}
					}
				}

				// The field path overwrites only details that already hold a treasure box id; a
				// matched detail without a box keeps its item.
				if( ReSetItem != null && !string.IsNullOrEmpty(ReSetItem.treasureBoxId) ) {
					// The server's drop replaces the item id and count previously stored from the
					// end-of-encounter response.
					ReSetItem.itemid1	= SensItem.itemId;
					ReSetItem.itemnum1	= SensItem.itemCnt;

                    //▽ユニークアイテム判定
                    if (SessionAPI.Util.CheckUniqueItemArrCount(SensItem.ids) && SessionAPI.Util.IsUniqueItem(SensItem.ids[0])) {
                        // Unique data is attached only when the id list passes
                        // CheckUniqueItemArrCount and its first entry is a unique item.
                        ReSetItem.SetUniqueItem(SensItem.ids.ToArray());
                    }
                    //△ユニークアイテム判定
                }

				// A line is appended only for drops that found a detail; unmatched drops leave no
				// trace in the text.
				if( ReSetItem != null ) {
					PDNullErrorMessage		= PDNullErrorMessage + "itemid : " + SensItem.itemId + "[" + SingletonMonoBehaviour<msgMng>.instance.GetMsg(SensItem.itemId) + "], " + ReSetItem.treasureBoxId + ", " + SensItem.itemCnt + "\n";
				}
			} 
		}
		//▲宝箱位置を決める処理↑

        isFinishExplorationFieldGoal            = true;
	}

	//探索すべてのキャラクターが戦闘不能時のレスポンス
	void cb_ExplorationFieldWipeout(CommData data) {
        // The resume party is saved with isAllDead set. The in-memory flag is then cleared, so
        // only the saved copy keeps the all-dead state.
        SubResumeParty.instance.isAllDead = true;
        SubResumeParty.instance.Save();
        // Set between the save and the reset, so by the time a poller sees true, the save has
        // already happened.
        isFinishExplorationFieldWipeout         = true;
        SubResumeParty.instance.isAllDead = false;
	}

	//探索をあきらめた時のレスポンス
	void cb_ExplorationFieldGiveup(CommData data) {
        // No response data is read; receiving the callback is enough.
        isFinishExplorationFieldGiveup          = true;
	}

	//探索フィールドだけで出てくるすべてのキャラクターが戦闘不能で帰るボタンのレスポンス
	void cb_ExplorationFieldReturnalive(CommData data) {
        // The response content is ignored; only completion is recorded.
        isFinishExplorationFieldReturnalive     = true;
	}


    //
    //探索ダンジョン
    //

	//探索スタート時のレスポンス
	public void API_ExplorationDungeonStart( string dungeonObjectId, int dungeonIndex, string supportUserCode, List<infoItem> baggageItems, string myselfCooking, string partyStatus, bool isFriend) {
        // The dungeon definition is loaded first because the encounter list sent to the server is
        // built from it.
        entityDungeon ed = SingletonMonoBehaviour<dbDungeon>.instance.Get(dungeonObjectId, dungeonIndex);
        // An unknown dungeon is logged and the method returns without a request. The encounter
        // number, the saved restart values and the start state are left untouched.
        if (ed == null) {
            Debug.LogError(dungeonObjectId+":"+dungeonIndex.ToString()+"is not found!!");
            return;
        }

        //リスタート用の記憶
        encounterNo                         = 0;
        // Reset before the restart values are saved, matching the field start.
        encounterStatus                     = (int)ENCOUNTER_STATUS.Win;
        // Same first-write-wins rule as the field start; the index uses 0 as its unset value.
        if (saveDungeonObjectId == null) {
            saveDungeonObjectId = dungeonObjectId;
        }
        if (saveSupportUserCode == null) {
            saveSupportUserCode = supportUserCode;
        }
        if (saveDungeonIndex == 0) {
    	    saveDungeonIndex = dungeonIndex;
        }

        //探索イベント群情報作成
        var lst = new List<SessionMng.commEncouter>();
        // Encounter numbers are 1-based positions in ed.encounters. Enemies that dbEncounterEnemy
        // marks as a group are sent as FRENDBATTLE, the rest as BATTLE.
        for (int i = 0; i < ed.encounters.Count; ++i) {
            string eId = ed.encounters[i];
            int eType = (int)TIMESPAN.BATTLE;
            if (SingletonMonoBehaviour<dbEncounterEnemy>.instance.IsGroup(eId)) {
                eType = (int)TIMESPAN.FRENDBATTLE;
            }
            lst.Add(new SessionMng.commEncouter(1 + i, eType));
        }
        // A boss is appended as encounter 99 when boss1 is non-empty. Example: encounters [A, B]
        // with B a group plus a boss give (1, BATTLE), (2, FRENDBATTLE), (99, FRENDBATTLE).
        if (!string.IsNullOrEmpty(ed.boss1)) {
            lst.Add(new SessionMng.commEncouter(99, (int)TIMESPAN.FRENDBATTLE));
        }

        //ダンジョン開始コール
		SingletonMonoBehaviour<SessionMng>.instance.MissionDungeonStart( new CBCommData(cb_ExplorationDungeonStart), dungeonObjectId, dungeonIndex, supportUserCode, baggageItems, myselfCooking, lst, partyStatus, isFriend );       
	}

	//ダンジョン探索イベント開始
	public void API_ExplorationDungeonBeginencounter(int eventAppearType, string partyStatus, bool isBoss) {
        // The counter is incremented before the check, so a call that is rejected still counts.
        ++countBeginencounter;
		// Proceeds only when exactly one begin is ahead of the ends. Example: begin 0 and end 0
		// become 1 and 0, and the call proceeds; a second begin before any end makes 2 against 1
		// and returns.
		if (countBeginencounter != countEndencounter+1) {
			//現在の戦闘と、終了したがAPI通信
			//getpositiveコールしないと、戦闘できない仕様にしている。app.js参照 beginencounter側の制御
			return;
		}
		// Past the configured number of events, nothing is prepared and the flag keeps its
		// previous value.
		if (countBeginencounter > eventCount) {
			//構成したイベント数より多く通知したらすべて通知したというテストだから終わる
			return;
		}
        // Cleared and set again in the same call, since no server request is made here.
        isFinishExplorationDungeonBeginencounter = false;
		encounterStatus							= (int)ENCOUNTER_STATUS.Win;

        // Uses the encounter data stored from the dungeon start response, indexed by encounterNo.
        // Example: after one finished encounter, index 1 gives the second encounter.
        commDungeonBattleData                   = commDungeonStartData.encounters[encounterNo];
        isFinishExplorationDungeonBeginencounter = true;		
	}

	//ダンジョン探索途中のバトル終了のコール
	public void API_ExplorationDungeonEndencounter(int eventAppearType, string enemyTeamId, List<infoItem> useItemList, string partyStatus, bool giveup, List<string> defeatedEnemy, List<commMonsterIdCnt> additionalMonster, bool openFlag, bool isBoss) {
		// Cleared first; an early return below leaves it false.
		isFinishExplorationDungeonEndencounter	= false;
		// Incremented before the comparison, so an end is accepted only when it pairs with the
		// begin that preceded it.
		++countEndencounter;
        // Example: begin 2 and end 1 become 2 and 2 and proceed; an extra end makes 3 against 2
        // and returns without a request.
        if (countEndencounter != countBeginencounter) {
			return;
        }
		// Beyond eventCount, the request is not sent.
		if (countEndencounter > eventCount) {
			// 構成したイベント数より多く通知したらすべて通知したというテストだから終わる
			return;
		}

		// Empty monster lists are sent as null, as on the field path.
		List<commMonsterIdCnt> addMonster = null;
		if( (additionalMonster != null) && (0 < additionalMonster.Count) ) {
			addMonster = additionalMonster;
		}

		string nextTeamId = null;
        // Sends the 1-based number of the finished encounter, or 99 for the boss.
        var next = encounterNo+1;
        if(isBoss){
            next = 99;
        }
        // On a failed start, the callback runs with null: encounterNo advances but no item is
        // recorded and no completion flag is set.
        if(SingletonMonoBehaviour<SubPartyMng>.instance.m_isErrorOnStart) {
            cb_ExplorationDungeonEndEncounter(null);
            return;
		}        
		// 戦闘終了通知
		SingletonMonoBehaviour<SessionMng>.instance.MissionDungeonEndencounter( new CBCommData(cb_ExplorationDungeonEndEncounter), progressId, next, eventAppearType, enemyTeamId, useItemList, partyStatus, giveup, defeatedEnemy, addMonster, openFlag, nextTeamId ); 
	}

	//ダンジョン探索終了のコール
	public void API_ExplorationDungeonGoal(List<long> characterAliveList, List<string> clearedmissionTargetList) {
		// Cleared before the request; cb_ExplorationDungeonGoal sets it after the drop matching.
		isFinishExplorationDungeonGoal = false;
		// clearedmissionTargetList is passed through; its results come back as the target item
		// lists handled in ExplorationDungeonGoal__.
		SingletonMonoBehaviour<SessionMng>.instance.MissionDungeonGoal(new CBCommData(cb_ExplorationDungeonGoal), progressId, characterAliveList, clearedmissionTargetList);
	}

	//ダンジョンの探索が全滅したときの終了のコール
	public void API_ExplorationDungeonWipeout(string battleLog) {
		// Cleared before the request; the shared wipeout callback saves the resume party and sets
		// it.
		isFinishExplorationDungeonWipeout = false;
		// Sends encounterNo + 1, the encounter in which the party was wiped out.
		SingletonMonoBehaviour<SessionMng>.instance.MissionDungeonWipeout(new CBCommData(cb_ExplorationDungeonWipeout), progressId, battleLog, encounterNo + 1);
	}

	//ダンジョン探索ごという探索をあきらめます
	public void API_ExplorationDungeonGiveup() {
        // Error path: the callback runs directly and marks giveup finished without a request.
        if (SingletonMonoBehaviour<SubPartyMng>.instance.m_isErrorOnStart) {
            cb_ExplorationDungeonGiveup(null);
            return;
		}
		// Cleared only on the request path, right before it is sent.
		isFinishExplorationDungeonGiveup = false;
		SingletonMonoBehaviour<SessionMng>.instance.MissionDungeonGiveup(new CBCommData(cb_ExplorationDungeonGiveup), progressId); 
	}

	//ダンジョン探索全員戦闘不能で探索終了のときのコール
	public CommData API_ExplorationDungeonReturnalive(string partyStatus) {
		// Returns the request handle; the flag turns true in cb_ExplorationDungeonReturnalive.
		isFinishExplorationDungeonReturnalive = false;
        return SingletonMonoBehaviour<SessionMng>.instance.MissionDungeonReturnalive(new CBCommData(cb_ExplorationDungeonReturnalive), progressId, partyStatus, encounterNo+1);     
	}


	//探索ダンジョン通信終了レスポンス群
	//探索ダンジョンスタートレスポンス
	void cb_ExplorationDungeonStart(CommData data) {
        // Without data, commDungeonStartData and progressId stay unset.
        if (data == null) {
            return;
        }
        // The error response is handed to SubPartyMng.ErrorOnStart, and start data is not stored.
        if( data.handling ){
            SingletonMonoBehaviour<SubPartyMng>.instance.ErrorOnStart(data.response); 
            return;
        }
        // Same stamina rule as the field start: solo, or multi when this client is the story
        // leader.
        if (SingletonMonoBehaviour<nguiMng>.instance.missionEntity != null) {
            if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() ||
                 (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsStoryLeader())) {
                    SingletonMonoBehaviour<Scene>.instance.SubStamina(SingletonMonoBehaviour<nguiMng>.instance.missionEntity.stamina);
            }
        } else {
           // 一度探索に入り、中断復帰した後に探索完了後、ここに到達してしまう
        }
        // Encounter numbering restarts at 0, so the first begin reads encounters[0].
        encounterNo                         = 0;
        encounterStatus                     = (int)ENCOUNTER_STATUS.Win;

        // The whole start response is kept because API_ExplorationDungeonBeginencounter reads each
        // encounter from it by encounterNo.
        commDungeonStartData = SessionUtil.JsonToMissionDungeonStart(data);
        // Setting progressId here makes isFinishExplorationDungeonStart true.
        progressId = commDungeonStartData.progressId;
        // A copy of the reference is handed to SubResumeParty, so the resume data can rebuild the
        // dungeon encounters.
        SubResumeParty.instance.commDungeonStartData = commDungeonStartData;
	}
    /// <summary>
    /// Sets progressId only; commDungeonStartData is not touched.
    /// </summary>
    public void ExplorationDungeonStart__(long data) {
        progressId                          = data;
    }

    /// <summary>
    /// Sends an HC_MULTI_BEGINENCOUNTER protocol message with no parameters added. The data
    /// argument is not read in this body.
    /// </summary>
    void cb_ExplorationMultiBeginencounter(SessionUtil.commDungeonBeginencounter data) {
        // The lambda receives the protocol's parent key, and the message is sent and then
        // completed with that key.
        SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(PROTOCOLKEY.HC_MULTI_BEGINENCOUNTER, (ParentKey) => {
            SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg();
            SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
        });
    }

    //探索ダンジョンの戦闘前コール
    public void ExplorationDungeonBeginencounter__() {
        // Takes the current encounter from the stored start data by encounterNo and keeps its
        // enemy team id for the battle.
        commDungeonBattleData               = commDungeonStartData.encounters[encounterNo];
        dungeonBattleEnemyTeamId            = commDungeonBattleData.teamId;
        // Set without any request, since the data is already local.
        isFinishExplorationDungeonBeginencounter        = true;
    }
    //探索ダンジョンの戦闘前コール
    public void ExplorationDungeonBeginencounter__(SessionUtil.commDungeonBeginencounter data) {
        // Uses the encounter supplied by the caller. Unlike the overload above, it does not update
        // dungeonBattleEnemyTeamId.
        commDungeonBattleData               = data;
        isFinishExplorationDungeonBeginencounter        = true;
    }

    //探索ダンジョンの戦闘終了コール
	void cb_ExplorationDungeonEndEncounter(CommData data) {
		// Incremented before the null check, so the failed-start path also moves to the next
		// encounter.
		encounterNo++;
		encounterStatus							= (int)ENCOUNTER_STATUS.Win;

	   	// With null data, nothing is recorded and isFinishExplorationDungeonEndencounter keeps its
	   	// false value.
	   	if( data != null ) {
	   		commMissionItem item				= SessionUtil.JsonToMissionDungeonEndencounter(data);
            // The shared handler records the item, updates the progress detail and save data, and
            // sets the flag.
            ExplorationDungeonEndEncounter__(item);
		}
	}
    /// <summary>
    /// Multi-play entry: the item arrives already parsed, and the same counter update and shared
    /// handler run without any response check.
    /// </summary>
    public void cb_DungeonMultiEndEncounter(commMissionItem item) {
        encounterNo++;
        encounterStatus                        = (int)ENCOUNTER_STATUS.Win;
        ExplorationDungeonEndEncounter__(item);
    }

    //探索ダンジョンの戦闘終了コール
    public void ExplorationDungeonEndEncounter__(commMissionItem item) {
        // Appends the event at the next index of eventDatas.
        SetEndEncounter(item.itemId, item.itemCnt);

        // Placeholder values, replaced when the current slot is non-null; right after
        // SetEndEncounter it holds the item just recorded.
        string itemId                   = "ITMG0001";
        int    itemNum                  = 1;

        if( eventDatas[currentEventIdx] != null ) {
            itemId                      = eventDatas[currentEventIdx].itemId;
            itemNum                     = eventDatas[currentEventIdx].num;
        }

        // Gets this party's progress details and picks the regular one matching currentEventIdx.
        List<entityProgressDetails> pd  = SingletonMonoBehaviour<dbProgressDetails>.instance.Get(partyNum);
        var detail                      = CurrentRegularDetail(pd);

        SubParty save = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
        // Without save data, the method marks the encounter finished and returns. eventDatas keeps
        // the item, but no detail, scene or resume data is updated.
        if (save == null) {
            isFinishExplorationDungeonEndencounter = true;
            return;
        }

        if (detail != null) {
            // Same box rule as the field path: a box id fills treasureBoxId and clears itemid1,
            // and the count goes to itemnum1 either way.
            if (Earth.Item.IsBox(itemId)) {
                detail.treasureBoxId    = itemId;
                detail.itemid1          = null;
                detail.itemnum1         = itemNum;
            } else {
                detail.treasureBoxId    = null;
                detail.itemid1          = itemId;
                detail.itemnum1         = itemNum;
            }
            // Rarity is copied from the item, not from eventDatas.
            detail.rareItem             = item.rare;
            SubScene scene              = save.GetScene(detail.timespan);
            if (scene != null) {
                // The scene is updated only when itemid1 differs from GAMEDEFINE.NoneItemID.
                if (detail.itemid1 != GAMEDEFINE.NoneItemID) {
                    scene.UpdateItem(detail);
                }
            }

            // プログレス詳細情報を追加
            if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()) {
                // In multi play, the updated detail is broadcast as CC_PLAYER_TREASUREBOX. The
                // detail's timespan is sent as ticks, along with the user code and a send time.
                SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(PROTOCOLKEY.CC_PLAYER_TREASUREBOX, (ParentKey) => {
                    SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "userCode", SingletonMonoBehaviour<dbUser>.instance.GetUserCode());
                    SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "time", detail.timespan.Ticks);
                    // These three values are read when the message is built inside the lambda, so
                    // they carry the detail's item fields at that moment.
                    SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "itemid1", detail.itemid1);
                    SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "itemnum1", detail.itemnum1);
                    SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "treasureBoxId", detail.treasureBoxId);
                    SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
                    SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg();
                    SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
                });
            }
        }

        //探索再開シーンを更新する
        save.SaveResumeData(save.sceneIndex + 1, SubResumeParty.Timing.AfterBattle, true);
        // Set last, after the resume save, so pollers can move on once the save is written.
        isFinishExplorationDungeonEndencounter = true;
    }

    /// <summary>
    /// The response is parsed into items keyed by user code.
    /// </summary>
    void cb_ExplorationMultiEndEncounter(CommData data) {
        Dictionary<string, commMissionItem> missionItem = SessionUtil.JsonToExplorationMultiEndencounter(data);
        // One message is created per player entry in MultiPlayMng's list.
        Dictionary<PlayListKey, PlayerInfo> infoList = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();

        // チームメンバーの報酬はなし
        foreach (KeyValuePair<PlayListKey, PlayerInfo> item in infoList) {
            // Disabled player entries get no message.
            if (item.Value.enable == false) {
                continue;
            }
            // Copied into a local so each lambda captures its own player's code.
            string code = item.Value.userCode;
            // 子機のDetailに孫機の戦闘報酬をプロトコルを通して書き込む
            SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(PROTOCOLKEY.HC_MULTI_ENDENCOUNTER, (ParentKey) => {
                SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "userCode", code);
                // A player without an entry in the response receives an empty commMissionItem
                // instead.
                if (missionItem.ContainsKey(code)) {
                    SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "item", missionItem[code]);
                } else {
                    SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "item", new commMissionItem());
                }
                // Every message carries the current Unix time as sendDt.
                SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
                SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg();
                SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
            });
        }
    }

	//探索ダンジョン終了レスポンス
	void cb_ExplorationDungeonGoal(CommData data) {
        // Only the party's own result is parsed; the friend result is the type's default value.
        // The flag is set after all matching is done.
        ExplorationDungeonGoal__(SessionUtil.JsonToMissionDungeonGoal(data), default(commMissionReward));
        isFinishExplorationDungeonGoal      = true;
	}
    /// <summary>
    /// Runs two passes over the same progress details: first the party's drops fill itemid1 and
    /// itemnum1, then friend drops fill the per-friend slots. Both use the same CHEST/BATTLE
    /// ordinal matching.
    /// </summary>
    public void ExplorationDungeonGoal__(commMissionReward MissionReward, commMissionReward friendrewardResult) {
        //サーバーの結果のデータをため込んでおく
        //▽宝箱位置を決める処理↓
        //探索でドロップした宝箱位置の決め方を処理

        //▽最初にこメソッドに来たらreawrdResultへコピーしておく↓

        string PDNullErrorMessage = "探索のProgressDetail取得に失敗しました。";
        // Stored first, so rewardResult is available even when the progress details are missing.
        rewardResult = MissionReward;
        //▽最初にこメソッドに来たらreawrdResultへコピーしておく↑

        List<entityProgressDetails> pd = SingletonMonoBehaviour<dbProgressDetails>.instance.Get(partyNum);
        // Without progress details both matching passes are skipped, but the target-item and
        // leader-bonus steps below still run.
        if( pd != null ) {
            
            // The number of server drops to place on the progress details.
            int dropNum             = rewardResult.dropItems.Count;
            int pdCounpt            = pd.Count;

            PDNullErrorMessage      = "■探索完了API出力■\n";
            PDNullErrorMessage      = PDNullErrorMessage + "探索中に起こったイベントの数 : " + pdCounpt + "\n";

            //サーバーから受け取ったアイテムを一つずつイベントと比較し宝箱に報酬情報を入れていく。
			for( int i = 0; i < dropNum; i++ ) {
				//サーバーから送られた経過を一つずつ見る
				commMissionItem SensItem		= rewardResult.dropItems[i];

				//キャッシュしている報酬を入れるデータ全てをクリア
				entityProgressDetails ReSetItem	= null;

				//探索データを順に調べて、episode番目（navigation.js参照）かを見ていく
				//frendbattle、
				int	ReSetItemCount				= 1;

				//該当キャラクター全ての局面の数文ループ
                for( int j = 0; j < pdCounpt; j++ ) {
					//中断履歴番号は配列なので、出力ごとに読み込む
					entityProgressDetails NoT		= pd[j];
					// Null detail entries are skipped and do not advance the counter.
					if( NoT != null ) {
						// Only CHEST and BATTLE details count. Example: [BATTLE, CHEST, BATTLE]
						// have ordinals 1, 2 and 3, so a drop with encounterNo 3 lands on the last
						// entry.
						if( NoT.type == (int)TIMESPAN.CHEST || NoT.type == (int)TIMESPAN.BATTLE) {
							//イベント内に発生した宝箱又はバトルで発生する宝箱のイベントなら通過
							//イベントン中のバトルと宝箱を何回目に発生したかを確認する
							//サーバーの結果を見て、エピソードと一致したら、そのイベント履歴を宝箱にアイテムを追加していく。
							if( ReSetItemCount == SensItem.encounterNo || ( SensItem.encounterNo == 99 && NoT.eventid == GAMEDEFINE.dungeonMissionBossEventId)) {
		                        //イベントから見つけた宝箱番号とサーバーから送られてきた番号が一緒だったら、
		                        //中断履歴から受け取っていた、宝箱が入っているアイテム群と
		                        //同じものを見つけたから、中断履歴を更新する
                                ReSetItem		= NoT;
                                // The first match ends the search.
                                break;
							}
							// Advanced only by CHEST or BATTLE details that did not match.
							ReSetItemCount++;
						}
					}
				}

				// Unlike the field path, any matched detail is overwritten, whether or not it
				// holds a treasure box id.
				if( ReSetItem != null ) {

					ReSetItem.itemid1	= SensItem.itemId;
					ReSetItem.itemnum1	= SensItem.itemCnt;

                    //▽ユニークアイテム判定
                    if (SessionAPI.Util.CheckUniqueItemArrCount(SensItem.ids) && SessionAPI.Util.IsUniqueItem(SensItem.ids[0])) {
                        ReSetItem.SetUniqueItem(SensItem.ids.ToArray());
                    }
                    //△ユニークアイテム判定
                }

				// A line is appended for each drop that found a detail.
				if( ReSetItem != null ) {
					PDNullErrorMessage		= PDNullErrorMessage + "encounter : " + SensItem.encounterNo + ",itemid : " + SensItem.itemId + "[" + SingletonMonoBehaviour<msgMng>.instance.GetMsg(SensItem.itemId) + "], " + ReSetItem.treasureBoxId + ", " + SensItem.itemCnt + "\n";
				}
			} 
            // The friend pass runs only when the friend result has a drop list.
            if(null!=friendrewardResult.dropItems) {
                //サーバーから受け取ったアイテムを一つずつイベントと比較し宝箱に報酬情報を入れていく。(君）
                dropNum             = friendrewardResult.dropItems.Count;
                pdCounpt            = pd.Count;

                PDNullErrorMessage                  +="\n■探索完了API出力■\n";
                PDNullErrorMessage                  = PDNullErrorMessage + "探索中に起こったイベントの数 : " + pdCounpt + "\n";

				// Each friend drop is placed with the same ordinal matching as the party drops.
				for( int i = 0; i < dropNum; i++ ) {
					//サーバーから送られた経過を一つずつ見る
					commMissionItem SensItem		= friendrewardResult.dropItems[i];

					//キャッシュしている報酬を入れるデータ全てをクリア
					entityProgressDetails ReSetItem	= null;

					//探索データを順に調べて、episode番目（navigation.js参照）かを見ていく
					//frendbattle、
					int	ReSetItemCount				= 1;

					//該当キャラクター全ての局面の数文ループ
                    for( int j = 0; j < pdCounpt; j++ ) {
						//中断履歴番号は配列なので、出力ごとに読み込む
						entityProgressDetails NoT		= pd[j];
						if( NoT != null ) {
                            // Same CHEST/BATTLE filter as the first pass, so both passes give the
                            // same ordinal to the same detail.
                            if( NoT.type == (int)TIMESPAN.CHEST || NoT.type == (int)TIMESPAN.BATTLE) {
								//イベント内に発生した宝箱又はバトルで発生する宝箱のイベントなら通過
								//イベントン中のバトルと宝箱を何回目に発生したかを確認する
								//サーバーの結果を見て、エピソードと一致したら、そのイベント履歴を宝箱にアイテムを追加していく。
                                if( ReSetItemCount == SensItem.encounterNo || ( SensItem.encounterNo == 99 && NoT.eventid == GAMEDEFINE.dungeonMissionBossEventId)) {
		                            //イベントから見つけた宝箱番号とサーバーから送られてきた番号が一緒だったら、
		                            //中断履歴から受け取っていた、宝箱が入っているアイテム群と
			                        //同じものを見つけたから、中断履歴を更新する
                                    ReSetItem		= NoT;
                                    // The first matching detail takes this friend's drop.
                                    break;
                                }
								ReSetItemCount++;
							}
						}
					}

					if( ReSetItem != null ) {
						// frienditemid1, frienduserCode, frienditemnum1 and friendtreasureBoxId
						// are read with the same index c, so they are treated as parallel lists of
						// at least frienditemid1's length.
						for( int c = 0; c < ReSetItem.frienditemid1.Count; c++ ){
							// Takes the first slot whose item id is exactly empty and whose user
							// code is the drop's user. Example: user codes [U1, U2] with empty ids
							// and a drop for U2 fill slot 1.
							if( ReSetItem.frienditemid1[c] == String.Empty && ReSetItem.frienduserCode[c] == SensItem.userCode ) {
								ReSetItem.frienditemid1[c]	= SensItem.itemId;
								ReSetItem.frienditemnum1[c]	= SensItem.itemCnt;

								//▽ユニークアイテム判定
								if( SessionAPI.Util.CheckUniqueItemArrCount(SensItem.ids) && SessionAPI.Util.IsUniqueItem(SensItem.ids[0]) ) {
									// Unique data goes to the friend slot c.
									ReSetItem.SetUniquefrendItem( c, SensItem.ids.ToArray() );
								}
								//△ユニークアイテム判定
								PDNullErrorMessage = PDNullErrorMessage + "encounter : " + SensItem.encounterNo + ",itemid : " + SensItem.itemId + "[" + SingletonMonoBehaviour<msgMng>.instance.GetMsg(SensItem.itemId) + "], " + ReSetItem.friendtreasureBoxId[c] + ", " + SensItem.itemCnt + "\n";
								// One slot per drop; a second drop for the same user goes to that
								// user's next empty slot.
								break;
							}
						}
					}
                }            
            }
        }
        //▲宝箱位置を決める処理↑

        //▽排出予定アイテムを獲得したかどうか↓
        if (MissionReward.missionTargetAllCompletedItem != null) { missionTargetAllCompleteItem = new ServerItem(MissionReward.missionTargetAllCompletedItem.ToArray()); }
        // Each target list is copied into a new ServerItem only when the reward provides it.
        if (MissionReward.missionTargetItems != null) { missionTargetItems = new ServerItem(MissionReward.missionTargetItems.ToArray()); }

        //▽リーダーボーナス獲得したかどうか↓
        if( friendrewardResult.leaderBounus != null && friendrewardResult.leaderBounus.Count > 0 ) {
            rewardResult.leaderBounus     = friendrewardResult.leaderBounus; 

        }
    }
	//探索マルチゴール後のレスポンス
	void cb_ExplorationMultiGoal(CommData data) {
		//サーバーの結果のデータをため込んでおく
		List<commMissionItem> ListNone = new List<commMissionItem>();
		// The response is parsed into rewards keyed by user code.
		Dictionary<string, commMissionReward> MissionReward = SessionUtil.JsonToExplorationMultiGoal(data);
        Dictionary<PlayListKey, PlayerInfo> infoList = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();

        // Builds a single HC_MULTI_GOAL message that carries the rewards of every player.
        SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(PROTOCOLKEY.HC_MULTI_GOAL, (ParentKey) => {
            // Tracks the user codes already written, so a user listed under several entries is
            // added only once.
            List<string> sendList = new List<string>();
            foreach (KeyValuePair<PlayListKey, PlayerInfo> item in infoList) {
                if (sendList.Contains(item.Value.userCode) == false) {
                    string code = item.Value.userCode;
                    long id = item.Value.characterId;
                    // Keys join a label, the user code and the character id. Example: code U1 with
                    // character 5 gives rewardU15 and dropU15.
                    if (MissionReward.ContainsKey(code)) {
                        commMissionReward value = MissionReward[code];
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "reward" + code + id, value.rewardItems);
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "drop" + code + id, value.dropItems);
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "AllComp" + code + id, value.missionTargetAllCompletedItem);
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "TagItem" + code + id, value.missionTargetItems);
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "leaderBounus" + code + id, value.leaderBounus);
                    } else {
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "reward" + code + id, ListNone);
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "drop" + code + id, ListNone);
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "AllComp" + code + id, ListNone);
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "TagItem" + code + id, ListNone);
                        SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "leaderBounus" + code + id, ListNone);
                    }
                    // Recorded after the parameters are added, so later entries with this code are
                    // skipped.
                    sendList.Add(item.Value.userCode);
                }
            }

            // The send time is added once for the whole message.
            SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
            SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg();
            SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);

            // The list is cleared after the message has been sent and completed.
            if (sendList != null) {
                sendList.Clear();
                sendList = null;
            }
        });
	}

    //探索フィールドゴール後に呼ばれる
    public void ExplorationMultiFinishGoal() {
        // Called after the multi goal flow, since cb_ExplorationMultiGoal itself only forwards
        // rewards.
        isFinishExplorationDungeonGoal = true;
    }

	//探索マルチゴール後のレスポンス
	void cb_ExplorationMultiGetIncentive(CommData data) {
		// Both lists are created even when parsing gives null, so the message below always has an
		// ids list.
		List<commUniqueItem>	ids	= new List<commUniqueItem>();
		List<commUniqueItem>	luckyids	= new List<commUniqueItem>();
        commMultiGorlGet MultiGorl = SessionUtil.JsonToExplorationMultiGetIncentive(data);
        if ( MultiGorl != null ) {

			// Each idList entry holds its own idList of dictionaries, and every one is converted
			// and added to a flat list.
			foreach( IDictionary item in MultiGorl.idList ){
 				IList			ItIds	=(IList)item["idList"];
				foreach( IDictionary ItIdCont in ItIds){
					ids.Add( SessionUtil.JsonToUniqueItem( ItIdCont ) );
				}
			}
            // Lucky lists are optional; each inner list is flattened into luckyids.
            if (MultiGorl.luckyListIds != null) {
                // 確定演出リクエスト時にも使用するため動的配列にしている
                for (int i = 0; i < MultiGorl.luckyListIds.Count; i++) {
                    foreach( IDictionary ItIdCont in MultiGorl.luckyListIds[i]){
                        luckyids.Add( SessionUtil.JsonToUniqueItem( ItIdCont ) );
                    }
                }
            }
        }

        // The incentive message carries this user's code and the unique ids.
        SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(PROTOCOLKEY.HC_MULTI_GETINCENTIVE, (ParentKey) => {
            SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "userCode", SingletonMonoBehaviour<dbUser>.instance.GetUserCode());
            SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "ids", ids);
            // firstContactUser is added only when the response has it.
            if (MultiGorl != null && MultiGorl.firstContactUser != null) {
                SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "firstContactUser", MultiGorl.firstContactUser);
            }
            // Lucky data and itemCnt are sent only when the response parsed.
            if( MultiGorl != null ) {
                SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "luckyids", luckyids);
                SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "luckyList", MultiGorl.luckyList);
                SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "itemCnt", MultiGorl.itemCnt);
            }
            SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
            SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg();
            SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
        });
            
	}
    
    //報酬を受け取り終わた後に呼ばれる
    public void ExplorationMultiFinishGetIncentive() {
        // Set from outside once the rewards have been received; no callback in this class sets it.
        isFinishExplorationMultiGetIncentive = true;
    }

	//探索ダンジョン全滅レスポンス
	void cb_ExplorationDungeonWipeout(CommData data) {
        // Same save sequence as the field wipeout: saved with isAllDead, then the in-memory flag
        // is cleared.
        SubResumeParty.instance.isAllDead = true;
        SubResumeParty.instance.Save();
        isFinishExplorationDungeonWipeout       = true;
        SubResumeParty.instance.isAllDead = false;

        // In multi play, a CC_PLAYER_CHANGE_OFF message is also sent with only a send time.
        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()) {
            SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(PROTOCOLKEY.CC_PLAYER_CHANGE_OFF, (ParentKey) => {
                SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
                SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg();
                SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
            });
        }
	}

	//探索ダンジョン途中中断レスポンス
	void cb_ExplorationDungeonGiveup(CommData data) {
        // Shared by the dungeon giveup and the multi mission giveup; response data is not read.
        isFinishExplorationDungeonGiveup        = true;
	}

	//探索ダンジョン途中中断レスポンス
	void cb_ExplorationMultiGiveup(CommData data) {
        // Completion only; the response is not inspected.
        isFinishExplorationMultiGiveup          = true;
	}

	//全員戦闘不能レスポンス
	void cb_ExplorationDungeonReturnalive(CommData data) {
        // Used by both the dungeon and multi return-alive calls.
        isFinishExplorationDungeonReturnalive   = true;
	}

	//探索マルチ開始レスポンス
	void cb_ExplorationMultiMissionStart(CommData data) {


        // Without data, the flag stays as it was.
        if( data == null ) {
            return;    
        }
        // On error, SubPartyMng gets the response. If this client is the story leader,
        // HC_FORCE_END_MULTI is also broadcast so the other players end the session.
        if( data.handling ){
            SingletonMonoBehaviour<SubPartyMng>.instance.ErrorOnStart(data.response); 

            if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsStoryLeader()) {
                SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(PROTOCOLKEY.HC_FORCE_END_MULTI, (ParentKey) => {
                    SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
                    SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg();
                    SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
                });
            }

            return;
        }

        // Set only on success; it is not cleared anywhere shown, so it stays true after the first
        // success.
        isFinishExplorationMultiMissionStart = true;
	}

	//探索マルチプレイ開始のコール
	public void API_ExplorationMultiStart( string dungeonObjectId, int dungeonIndex, List<commMultiInfo> userList, string roomId) {
        // As in the solo dungeon start, the encounter list comes from the dungeon definition, and
        // an unknown dungeon is logged without sending.
        entityDungeon ed = SingletonMonoBehaviour<dbDungeon>.instance.Get(dungeonObjectId, dungeonIndex);
        if (ed == null) {
            Debug.LogError(dungeonObjectId+":"+dungeonIndex.ToString()+"is not found!!");
            return;
        }
        //リスタート用の記憶
        encounterNo = 0;
        encounterStatus = (int)ENCOUNTER_STATUS.Win;
        // First-write-wins restart values; no support user is involved in multi play.
        if (saveDungeonObjectId == null) {
            saveDungeonObjectId = dungeonObjectId;
        }
        if (saveDungeonIndex == 0) {
    	    saveDungeonIndex = dungeonIndex;
        }

        //探索イベント群情報作成
        var lst = new List<SessionMng.commEncouter>();
        // Numbers encounters from 1 and marks group enemies FRENDBATTLE, then appends boss 99 when
        // boss1 is set.
        for (int i = 0; i < ed.encounters.Count; ++i) {
            string eId = ed.encounters[i];
            int eType = (int)TIMESPAN.BATTLE;
            if (SingletonMonoBehaviour<dbEncounterEnemy>.instance.IsGroup(eId)) {
                eType = (int)TIMESPAN.FRENDBATTLE;
            }
            lst.Add(new SessionMng.commEncouter(1 + i, eType));
        }
        if (!string.IsNullOrEmpty(ed.boss1)) {
            lst.Add(new SessionMng.commEncouter(99, (int)TIMESPAN.FRENDBATTLE));
        }

        //ダンジョン開始コール
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationMultibattleStart( new CBCommData(cb_ExplorationMultiStart), dungeonObjectId, dungeonIndex, userList, lst, null, roomId);               
	}

    /// <summary>
    /// The multi start data is turned into its string form for forwarding to other players.
    /// </summary>
    string MultiStartToJson(SessionUtil.commMultiDungeonStart com) {
        return com.ToString();
    }
    /// <summary>
    /// Rebuilds start data from the forwarded JSON text. Without a progressId key, it returns an
    /// object with default fields and no encounter list.
    /// </summary>
    SessionUtil.commDungeonStart JsonToMultiStart(string jsn) {
        SessionUtil.commDungeonStart com = new SessionUtil.commDungeonStart();
        IDictionary dic=(IDictionary)MiniJSON.Json.Deserialize(jsn);
        if( dic.Contains("progressId") ){
            // Defaults to 0 when the value cannot be read.
            com.progressId = dbUtil.GetLong( dic, "progressId", 0 );
            // The list is created before checking for encounters, so with a progressId but no
            // encounters it is empty rather than null.
            com.encounters = new List<SessionUtil.commDungeonBeginencounter>();
            if( dic.Contains("encounters") ){
                IList           itmList                 = (IList)dic["encounters"];
                try {
                    foreach( IDictionary itmDic in itmList ) {
                        SessionUtil.commDungeonBeginencounter set = new SessionUtil.commDungeonBeginencounter();
                        // Starts with the shared teamId; a per-user entry for this user can
                        // override it.
                        set.teamId  = dbUtil.GetString( itmDic, "teamId", null );

                        if( itmDic.Contains("userList") ){
                            IList           list                 = (IList)itmDic["userList"];
                            for( int i=0; i<list.Count; i++ ) {
                                IDictionary itm = (IDictionary)list[i];
                                string user = dbUtil.GetString( itm, "userCode", null );
                                // Only the entry whose userCode equals the local user's code is
                                // used. Its teamId replaces the shared one, falling back to the
                                // shared value when missing.
                                if ( user == SingletonMonoBehaviour<dbUser>.instance.GetUserCode() ) {
                                    set.teamId  = dbUtil.GetString( itm, "teamId", set.teamId );

                                    // Treasure is taken from this user's entry, or set to null
                                    // when that entry has none.
                                    if( itm.Contains("treasure") ){
                                        set.treasure = SessionUtil.JsonToExplorationTreasure( (IDictionary)itm["treasure"] );
                                    }
                                    else{
                                        set.treasure = null;
                                    }

                                    break;
                                }
                            }
                        }
                        com.encounters.Add(set);
                    }
                }
                catch{
                    Debug.LogError("encounters is null ?");
                }
            }
        }
        return com;
    }
	public void cb_ExplorationMultiStart(CommData data) {

         // A null response stops here; start data and progressId stay unset.
         if( data == null ) {
            return;    
        }
        // Errors go to SubPartyMng.ErrorOnStart without broadcasting anything.
        if( data.handling ){
            SingletonMonoBehaviour<SubPartyMng>.instance.ErrorOnStart(data.response); 
            return;
        }
        // Same stamina rule as the other starts: solo, or the story leader in multi play.
        if (SingletonMonoBehaviour<nguiMng>.instance.missionEntity != null) {
            if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() ||
                 (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsStoryLeader())) {
                    SingletonMonoBehaviour<Scene>.instance.SubStamina(SingletonMonoBehaviour<nguiMng>.instance.missionEntity.stamina);
            }
        } else {
           // 一度探索に入り、中断復帰した後に探索完了後、ここに到達してしまう
        }

        // The multi start response is parsed and converted to single-player start data, so the
        // begin-encounter code can index it the same way.
        SessionUtil.commMultiDungeonStart           com = SessionUtil.JsonToExplorationMultiStart(data);
        commDungeonStartData = com.ToSingleData();

        // 子機が親機から受け取ったJSONを孫機に配信する
        string sendst = MultiStartToJson(com);
        SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(PROTOCOLKEY.HC_MULTI_START, (ParentKey) => {
            // The parameter key is spelled respons.
            SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "respons", sendst);
            SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
            SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg();
            SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
        });
	}
    /// <summary>
    /// Receiving end of HC_MULTI_START: the JSON is parsed for this user, and progressId is taken
    /// from it.
    /// </summary>
    public void cb_ExplorationMultiStartChild(string res) {
        commDungeonStartData                = JsonToMultiStart(res);
        progressId                          = commDungeonStartData.progressId;
    }

	//探索マルチ開始イベントのコール
	public void API_ExplorationMultiBeginencounter(int eventAppearType, string partyStatus) {

		//親機の場合
		//パーティに参加数分レスポンスを返す
        ++countBeginencounter;
		// Same pairing rule as the dungeon begin: the begin count must be exactly one ahead of the
		// end count.
		if (countBeginencounter != countEndencounter+1) {
			//現在の戦闘と、終了したがAPI通信 
			return; 
		}

		// Past eventCount, nothing is sent.
		if (countBeginencounter > eventCount) {
			//構成したイベント数より多く通知したらすべて通知したというテストだから終わる
			return;
		}

        // Cleared here; no line in this method sets it back to true.
        isFinishExplorationDungeonBeginencounter = false;


        // Sends the HC_MULTI_BEGINENCOUNTER message for the current encounter from the stored
        // start data.
        cb_ExplorationMultiBeginencounter(commDungeonStartData.encounters[encounterNo]);
	}

	//探索イベント終了のコール
	public void API_ExplorationMultiEndencounter(int eventAppearType, string enemyTeamId, List<commMultiInfo> userList, string partyStatus, bool giveup, List<string> defeatedEnemy, List<commMonsterIdCnt> additionalMonster, bool isBoss) {
		// Cleared before the request; the shared end-encounter handler sets it on the players that
		// receive the item.
		isFinishExplorationDungeonEndencounter	= false;
		++countEndencounter;
        // Unlike the dungeon path, a mismatch does not abort: the end count is forced to equal the
        // begin count, and the request continues.
        if (countEndencounter != countBeginencounter) {
			countEndencounter = countBeginencounter;
        }
		// Past eventCount, nothing is sent.
		if (countEndencounter > eventCount) {
			//構成したイベント数より多く通知したらすべて通知したというテストだから終わる
			return;
		}

		// Empty monster lists are sent as null.
		List<commMonsterIdCnt> addMonster = null;
		if( (additionalMonster != null) && (0 < additionalMonster.Count) ) {
			addMonster = additionalMonster;
		}

        string nextTeamId = null;
        // Sends encounterNo + 1, or 99 for the boss.
        var next = encounterNo+1;
        if(isBoss){
            next = 99;
        }

		//親機の場合
		//パーティに参加数分レスポンスを返す
		// 戦闘終了通知
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationMultibattleEndencounter( 
			new CBCommData(cb_ExplorationMultiEndEncounter), progressId, next,  enemyTeamId, userList, partyStatus, giveup, defeatedEnemy, addMonster, nextTeamId ); 

	}
	//子供の危機の処理母子
	//バトルビリビリなし
	public void API_ExplorationMultiBeginencounterChild() {
		//事前通知は子機ではAPIたたかないので、終わらせる
		isFinishExplorationDungeonBeginencounter = false;
	}

    //協力会シーンへのリクエスト
    public void ExplorationMultiBeginencounterRequest() {
        // Sends a CH_MULTI_BEGIN_REQUEST with this user's code and no other data.
        SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol(PROTOCOLKEY.CH_MULTI_BEGIN_REQUEST, (ParentKey) => {
            SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam(ParentKey, "userCode", SingletonMonoBehaviour<dbUser>.instance.GetUserCode());
            SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg();
            SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg(ParentKey);
        });
    }

    // EVENT_CIRCUS_020
    public void FAKE_ExplorationMultiChildEndencounter(List<string> defeatedEnemy, List<commMonsterIdCnt> additionalMonster) {
		// Empty monster lists are normalized to null, as in the real end-encounter calls.
		List<commMonsterIdCnt> addMonster = null;
		if ((additionalMonster != null) && (0 < additionalMonster.Count)) {
			addMonster = additionalMonster;
		}
        // Goes to SessionMng's fake end-encounter with no progress id and no callback, so no flag
        // or counter in this class changes.
        SingletonMonoBehaviour<SessionMng>.instance.FakeExplorationMultibattleEndencounter(defeatedEnemy, addMonster);
	}

    //探索マルチゴールコール
    public void API_ExplorationMultiGoal(List<string> characterAliveList, List<string> onlineList, List<string> clearedmissionTargetList, Dictionary<string, List<long>> distCharacter) {
        // Both flags are cleared. cb_ExplorationMultiGoal sets neither; ExplorationMultiFinishGoal
        // and ExplorationMultiFinishGetIncentive set them.
        isFinishExplorationDungeonGoal = false;
        isFinishExplorationMultiGetIncentive = false;
        // The response is broadcast to all players by cb_ExplorationMultiGoal.
        SingletonMonoBehaviour<SessionMng>.instance.ExplorationMultibattleGoal(new CBCommData(cb_ExplorationMultiGoal), progressId, characterAliveList, onlineList, clearedmissionTargetList, distCharacter);           
    }
    //探索マルチゴールコール子機
    public void API_ExplorationMultiGoalChild() {
        // The child variant only clears the same two flags and sends nothing.
        isFinishExplorationDungeonGoal = false;
        isFinishExplorationMultiGetIncentive = false;
    }

	//探索マルチ全滅のコール
	public void API_ExplorationMultiWipeout(string battleLog) {
		// Cleared before the request; the callback is shared with the solo dungeon wipeout.
		isFinishExplorationDungeonWipeout = false;
		// No encounter number is sent. The shared callback still saves the all-dead state and
		// sends CC_PLAYER_CHANGE_OFF in multi play.
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationMultibattleWipeout(new CBCommData(cb_ExplorationDungeonWipeout), progressId, battleLog);
	}

	//探索マル池全滅のコール子機
	public void API_ExplorationMultiWipeoutChild() {

		//サーバーのゆうがない
		//親機がえらばるまでは、なにもせず、戦闘不能ならである
		isFinishExplorationDungeonWipeout = false;
	}

	//探索マルチ探索をあきらめるボタンのコール
	public void API_ExplorationMultiGiveup() {
		// Cleared before the request; cb_ExplorationMultiGiveup sets it.
		isFinishExplorationMultiGiveup = false;
		// Only the progress id is sent.
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationMultibattleGiveup(new CBCommData(cb_ExplorationMultiGiveup), progressId); 
	}

	//探索めちぽレイ全滅のコール
	public CommData API_ExplorationMultiReturnalive() {
		// Shares the dungeon return-alive flag and callback.
		isFinishExplorationDungeonReturnalive = false;
        // Returns the request handle, as the other return-alive calls do.
        return SingletonMonoBehaviour<SessionMng>.instance.ExplorationMultibattleReturnalive(new CBCommData(cb_ExplorationDungeonReturnalive), progressId);     
	}

	//探索マルチ開始コール
	//開始時のプレイヤー数分、srameにたたいて、でフォまるで待たされる
	public void API_ExplorationMultiMissionStart(string roomId, List<infoItem> baggageItems, string myselfCooking) {
		// No flag is cleared here; cb_ExplorationMultiMissionStart sets
		// isFinishExplorationMultiMissionStart on success.
		SingletonMonoBehaviour<SessionMng>.instance.MultibattleMissionStart(new CBCommData(cb_ExplorationMultiMissionStart), roomId, baggageItems, myselfCooking);           
	}

	//探索マルチプレイ参加可能人数更改のコール
	public void API_ExplorationMultibattleUpdateUser(List<string> userOnlineList) {
		// Sent with a null callback, so no response is handled and no flag changes.
		SingletonMonoBehaviour<SessionMng>.instance.ExplorationMultibattleUpdateUser(null, progressId, userOnlineList);
	}

    //探索終了時にインセンティブ受け取るコール
    public void API_ExplorationMultiMissionGoal(string roomId, List<Earth.Json.Item> list) {
        // The response is handled by cb_ExplorationMultiGetIncentive, which broadcasts the unique
        // and lucky ids.
        SingletonMonoBehaviour<SessionMng>.instance.MultibattleMissionGoal(new CBCommData(cb_ExplorationMultiGetIncentive), roomId, list);           
    }

    //探索中断コール
    public void API_ExplorationMultiMissionGiveup(string roomId, List<Earth.Json.Item> list) {
        // Uses the dungeon giveup flag and callback, so the flag is true once the response
        // arrives.
        isFinishExplorationDungeonGiveup = false;
		SingletonMonoBehaviour<SessionMng>.instance.MultibattleMissionGiveup(new CBCommData(cb_ExplorationDungeonGiveup), roomId, list);           
    }    
}
