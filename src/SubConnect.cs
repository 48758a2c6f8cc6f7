/*
 * Relays multiplayer battle commands between the local battle code and MultiPlayMng. Outgoing
 * sends go through a SubConnectExchange that is created lazily and wired with this class's receive
 * handlers and with MultiPlayMng's protocol functions. Incoming messages enter through
 * cbMultiReceive and reach a Recv handler, which either queues a ConnectData in receiveData or
 * invokes a registered callback. Connection indices are mapped to battle indices by matching
 * players against party member slots. A per-round flag list and the SyncWait coroutine hold
 * default-attack start until the peers report ready, and MultiMissionStart needs the exchange to
 * exist already, because it clears it without a null check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// マルチバトルにおける各自のデフォルト攻撃を送受信するCmd
/// </summary>
public class SubConnect {

	public delegate bool CBPermission(ConnectData resData);	
	public delegate void CBCancelOrb(eBATTLE_INDEX idx,string skill);
	public delegate void CBSpeedFlag(bool flag);
	public delegate void CBSyncHp(string hp);
	public delegate void CBTurnChange(int turnFlag, int turnCount, int turnCt, int bossTurnCt);
	public delegate void CBOrbEnemy(int actor, string skillId, float recast);
	public delegate void CBTargetRecv(eBATTLE_INDEX idx, bool isTarget, int targetOrder);
	public delegate void CBMoveOrb(int actor, long orbIdx);
	public delegate void CBOrbGauge( int actor , string gaugeList );
	public delegate void CBOverKill( int flag );

	public CBCancelOrb				cbCancelOrb;
	public CBSpeedFlag				cbSpeedFlag;
	public CBSyncHp					cbSyncHp;
	public CBTurnChange				cbTurnChange;
	public CBOrbEnemy				cbOrbEnemy;
	public CBOverKill				cbOverKill;

	public int[] ConToBtlIdx = new int[4];

	public class ConnectData {
		public eBATTLE_INDEX actor;
		public eBATTLE_INDEX target;
		public int actKind;
		public string skill;
		public int level;
		public string userCode;
		public long orbId;
		public eSKILL_CATEGORY orbCate;
		public int seed;
		public bool isCutting = false;
		public int cuttingTargetUnitNo;
		public bool isTurnChange = false;

		public string aiKeyCount;	 //< ナルシス用. クライアント依存.
		public string str;//汎用
	}

	/// <summary>
	/// Received commands in arrival order; RecvDefaultAct, RecvSceneFlag and RecvTurnChange append
	/// here, and MultiMissionStart empties it.
	/// </summary>
	public List<ConnectData> receiveData = new List<ConnectData>();
	public ConnectData sendData = new ConnectData();

	private bool isConnect = false;
	public bool lockDefAtkSend = false;
	public float lockTime = 0;

	/// <summary>
	/// Every action is permitted until SetPermissionCb installs a different check.
	/// </summary>
	public SubConnect() {
		// ネットワークバトルでなければ権限チェック無しにしておく
		cbPermission = Permission;
	}

	public bool IsConnect() { return isConnect; }

	// デフォルト攻撃実行権限
	private CBPermission cbPermission;

	/// <summary>
	/// The check installed here decides in RecvAskUseOrb whether a received orb request is queued
	/// at all.
	/// </summary>
	public void SetPermissionCb( CBPermission cb ) {
		cbPermission = cb;
	}

	public void SetCancelOrbCb( CBCancelOrb cb ) {
		cbCancelOrb = cb;
	}

	public void SetSpeedFlagCb( CBSpeedFlag cb ) {
		cbSpeedFlag = cb;
	}

	public void SetSyncHpCb( CBSyncHp cb ) {
		cbSyncHp = cb;
	}

	public void SetTurnChangeCb( CBTurnChange cb ) {
		cbTurnChange = cb;
	}

	public void SetOrbEnemyCb( CBOrbEnemy cb ) {
		cbOrbEnemy = cb;
	}

	public void SetOverKillStartCb( CBOverKill cb ) {
		cbOverKill = cb;
	}

	/// <summary>
	/// マルチであるか
	/// </summary>
	public bool IsMulti() {

		bool bMulti = false;

		// Besides answering, this creates the exchange the first time multiplayer is seen, so
		// later sends have something to call.
		if ( this.singleton.isMulti ) {

			// マルチ
			bMulti = true;

			// 使用可能
			if ( this.exchange == null ) {

				// 変換作成
				this.CreateExchange();
			}
		}

		return bMulti;
	}

	public bool IsMultiConnect() {

		bool bMulti = false;

		// Any network state other than Close counts as connected, including states that are not
		// fully open.
		if ( this.singleton.NetState != MultiPlayMng.eNetState.Close) {

			// マルチ
			bMulti = true;
		}

		return bMulti;
	}

	private void CreateExchange() {

		// Guarded so repeated calls from IsMulti or cbMultiReceive build and initialise the
		// exchange only once.
		if ( this.exchange == null ) {

			this.exchange = new SubConnectExchange();

			// This array goes to Init exactly as written, so changing its order changes which
			// handler each position gets.
			Action<System.Collections.IDictionary>[] method = new Action<System.Collections.IDictionary>[] {
				this.RecvDefaultAct ,	// 通信：デフォルト攻撃
				this.RecvUseSkill ,		// 通信：スキル使ってよいか
				this.RecvAskUseOrb ,	// 通信：オーブ発動していいか
				this.RecvSelectTarget ,	// 通信：ターゲット
				this.RecvMoveOrb ,		// 通信：オーブ移動
				this.RecvOrbGauge ,		// 通信：オーブ回転速度
				this.RecvSpeedFlag ,	// 通信：早送り、音ゲーフラグ
				this.RecvOrbCancel ,	// 通信：オーブキャンセル
				this.RecvSceneFlag ,	// 通信：シーンコマンドのフラグ
				this.RecvSyncHP ,		// 通信：同期用HP
				this.RecvTurnChange ,   // 通信：ターン切り替え
				this.RecvOrbEnemy ,		// 通信：エネミーのオーブ情報
				this.RecvOverKill ,     // 通信：オーバーキルスタート
			};

			//MultiPlayMngのメソッドをつかってEchangeを初期化する
			var mpMng = this.singleton;

			// The exchange gets parent detection, MultiPlayMng's create/add/send/complete steps, a
			// seeded random source and the clock, so it can build and time messages without
			// knowing MultiPlayMng itself.
			this.exchange.Init(
				method,
				this.IsParent,
				mpMng.CreateProtocol,
				mpMng.AddParam,
				mpMng.SendMsg,
				(int seed) => { return svBattleMng.RandSeed(seed); },
				EarthUtil.NowUnixTime,
				mpMng.CompleteMsg
				);
		}
	}

	/// <summary>
	/// マルチクエスト開始で使用される初期化
	/// </summary>
	public void MultiMissionStart() {

		// Exchangeのクリア
		this.exchange.Clear();

		// デフォルト攻撃の受信データクリア
		this.receiveData.Clear();

		// コールバッククリア
		// 強制: 音ゲーの倍速化は戦闘毎に戻す.
		this.cbMoveOrb		= null;
		// The move, speed and gauge callbacks are dropped at each mission start, so the battle
		// must register them again; the speed flag is also forced back this way.
		this.cbSpeedFlag	= null;
		this.cbOrbGauge		= null;

		// プレイヤを確認する
		foreach ( PlayListKey key in this.singleton.playerList.Keys ) {

			// Picks the first entry marked as the local player; if none is marked, mySelf keeps
			// its earlier value.
			var chara = this.singleton.playerList[key];
			if ( chara.mySelf == true ) {

				this.mySelf = chara;
				break;
			}
		}
	}

	/// <summary>
	/// 受信けっかによる1キャラの行動を通知
	/// </summary>
	public void cbMultiReceive( System.Collections.IDictionary data ) {

		// Creating the exchange here lets a message that arrives before IsMulti has run still
		// reach its handler.
		if ( this.exchange == null ) {

			this.CreateExchange();
		}

		this.exchange.cbMultiReceive( data );
	}

	/// <summary>
	/// 接続側InDexから戦闘側への変換
	/// </summary>
	public eBATTLE_INDEX ConToBtlIndex( int con ) {
	
		// プレイヤが居ない場合は自身
		var player = this.singleton.GetPlayer( con );

		// With no player for this connection index, the index is cast straight to a battle index.
		if ( player == null ) {

			return (eBATTLE_INDEX)con;
		}

		for ( int i = 0 ; i < 4 ; i++ ) {

			// Member slots are 1-based, so a match in slot 3 (i = 2) gives battle index 2.
			var member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1 , (i+1) );

			// A match needs both user code and character id, so one user with two characters
			// resolves to the right slot.
			if ( member != null &&  member.userid == player.userCode && member.characterId == player.characterId  ) {

				return (eBATTLE_INDEX)i;
			}
		}

		// 見つからない時は自身(まだ応急処置的な)
		return 0 ;
	}

	/// <summary>
	/// 戦闘側InDexから接続側IndexIndex
	/// </summary>
	public int BtlToConIndex( eBATTLE_INDEX bIdx ) {
		// 戦闘側ナンバーリングをそのまま流用
		return (int)bIdx;
	}

	/// <summary>
	/// Always sent with kind 0, which is CommandKind.DoDefAtk.
	/// </summary>
	public void MultiSendDefAct( ConnectData send) {

		this.exchange.MultiSendDefAct( 0 , send );
	}

	public void MultiSendDefActStart(bool bForce = false) {
		// A forced send reuses the current sync slot; otherwise a new false slot is appended and
		// SyncNow points at it, so SetSync and IsSync act on the newest round.
		if (!bForce)
		{
			if (SyncNow - 1 >= 0 && !bSync[SyncNow - 1])
			{//他プレイヤが全員準備できてないのに次が来た！
			}

			bSync.Add(false);
			SyncNow++;
		}

		// Sends only the local user code and send time; the peers' replies are what mark the slot
		// ready.
		this.singleton.CreateProtocol( "CS_BATTLE_DEFAULTACTSTART" , (string pid) => {
			this.singleton.AddParam( pid , "userCode" , SingletonMonoBehaviour<dbUser>.instance.GetUserCode() );
			this.singleton.AddParam( pid , "sendDt" , EarthUtil.NowUnixTime() );
			this.singleton.SendMsg( false );
			this.singleton.CompleteMsg( pid );
		} );
	}

	/// <summary>
	/// The exchange fills the passed object in place and converts actor and target with
	/// ConToBtlIndex through the lambda.
	/// </summary>
	public void GetRecvData(System.Collections.IDictionary res, ref ConnectData recData) {

		this.exchange.GetRecvData( res , recData , ( int con ) => {

			return ConToBtlIndex( con );
		});
	}

    /// <summary>
    /// SyncNow is the count of non-forced start rounds, so bSync[SyncNow - 1] is the current
    /// round's ready flag.
    /// </summary>
    private int SyncNow = 0;
    private List<bool> bSync = new List<bool>();
    /// <summary>
    /// Set while a SyncWait coroutine is running, so a second one waits until the first finishes.
    /// </summary>
    private bool bSyncRun = false;
    public void InitSync()
    {
        bSync.Clear();
        SyncNow = 0;
        bSyncRun = false;
    }
    public void SetSync()
    {
        // With no round started yet there is no slot to mark. After two non-forced starts SyncNow
        // is 2 and bSync[1] is set.
        if (bSync.Count == 0) {
			return;
		}

        bSync[SyncNow - 1] = true;
    }

    public bool IsSync()
    {
        // No round started is reported as not synced.
        if (bSync.Count == 0) {
			return false;
		}

        return bSync[SyncNow - 1];
    }

    public System.Collections.IEnumerator SyncWait(){

		//スレッド占有性を示してから通信の内容を修正
		while (bSyncRun) {
			yield return new WaitForEndOfFrame();
		}
		bSyncRun = true;

        euiSceneMng.instance.websocketWaiting = true;
        float requestTime = Time.time;
        // First waits for MultiPlayMng to clear bSyncOk, and gives up after comm_timeout_seconds
        // by forcing it false.
        while (MultiPlayMng.instance.bSyncOk)
        {
            if (Time.time >= requestTime + dbVariableMast.instance.comm_timeout_seconds)
            {
                MultiPlayMng.instance.bSyncOk = false;
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        requestTime = Time.time;
        // The start request goes through SubPartyMng's connect instance, and the loop below polls
        // that same instance until the new round is marked ready.
        SubPartyMng.instance.connect.MultiSendDefActStart();
        while (!SubPartyMng.instance.connect.IsSync())
        {
            // Leaves without being synced if the connection closes or this client is kicked, so
            // callers cannot assume IsSync is true afterwards.
            if (!SubPartyMng.instance.connect.IsMultiConnect()) break;
            if (MultiPlayMng.instance.bKick) break;

            yield return new WaitForEndOfFrame();

            //親だったら何かあるかもしれない
            if (IsParent() && Time.time >= requestTime + dbVariableMast.instance.comm_timeout_seconds)
            {
                MultiPlayMng.instance.CreateProtocol("HC_SYNC_RESPON_NONE_KICK", (string ParentKey) => {
                    MultiPlayMng.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
                    MultiPlayMng.instance.SendMsg(false);
                    MultiPlayMng.instance.CompleteMsg(ParentKey);
                });
                requestTime = Time.time;
            }
        }

		//占有を解除する
		bSyncRun = false;

		// Clearing both flags lets the next SyncWait proceed and ends the scene's websocket wait
		// state.
		euiSceneMng.instance.websocketWaiting = false;
		
	}

	private void RecvDefaultAct( System.Collections.IDictionary res ) {

		ConnectData recData = new ConnectData();

		this.GetRecvData( res , ref recData );

		this.receiveData.Add( recData );
	}

	/// <summary>
	/// 通信中は延長
	/// </summary>
	/// <returns></returns>
	public bool IsBusy() {

		// Only the parent reports busy; other clients always get false.
		if ( this.IsParent() && this.exchange != null ) {

			return this.exchange.IsBusy();
		}

		return false;
	}

	/// <summary>
	/// 通信タイムアウト計測用
	/// </summary>
	/// <returns></returns>
	public float GetBusyTime() {

		if ( this.exchange != null ) {

			// Without an exchange the current time is returned, so elapsed time measured from it
			// is about zero.
			return this.exchange.GetBusyTime();
		}

		return Time.realtimeSinceStartup;
	}

	/// <summary>
	/// 強制的に通信ロックを解除する
	/// </summary>
	public void ExchangeClear() {

		if ( this.exchange != null ) {

			this.exchange.Clear();
		}
	}

	/// <summary>
	/// 親か
	/// </summary>
	/// <returns></returns>
	public bool IsParent() {

		// The local player is looked up by its own user code; if that player is not in the list,
		// this client is not treated as the parent.
		var player = this.singleton.GetPlayer( SingletonMonoBehaviour<dbUser>.instance.GetUserCode() );

		if ( player == null ) {

			return false;
		}

		return player.host;
	}

	/// <summary>
	/// クエスト親
	/// </summary>
	/// <returns></returns>
	public bool IsStoryLeader() {

		var multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();
		if ( multi == null ) {

			return false;
		}

		// False when no multi scene is loaded; otherwise compares the scene's story leader with
		// the local user code.
		return multi.StoryLeader == SingletonMonoBehaviour<dbUser>.instance.GetUserCode();
	}

	/// <summary>
	/// 部屋親 と クエスト親　
	/// </summary>
	/// <returns></returns>
	public bool IsHostStoryLeader() {

		var multi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();
		if ( multi == null ) {

			return false;
		}

		// 親取得
		var leader = this.singleton.GetHostPlayer();
		// True only when the multi scene exists, a host is known and the host's user code equals
		// the story leader.
		if ( leader == null ) {

			return false;
		}

		// 判定
		return multi.StoryLeader == leader.userCode;
	}


	public void MultiSendUseSkill( eBATTLE_INDEX user , string id , int level , eBATTLE_INDEX target ) {

		var sendKind = (int)CommandKind.DoUseSkill;
		this.exchange.MultiSendUseSkill( sendKind , (int)user , id , level , (int)target );
	}

	/// <summary>
	/// オーブを使う
	/// </summary>
	/// <param name="data"></param>
	public void MultiSendUseOrb( ConnectData send ) {

		var sendKind = (int)CommandKind.UseOrb;
		// The local user code is sent along so receivers can tell whose orb request this is.
		this.exchange.MultiSendUseOrb( sendKind , SingletonMonoBehaviour<dbUser>.instance.GetUser().userCode , send );
	}


	public void MultiSendOrbCommand( ConnectData send ) {

		var sendKind = (int)CommandKind.DoUseOrb;
		this.exchange.MultiSendOrbCommand( sendKind , send );

	}

	private void RecvUseSkill( System.Collections.IDictionary res ) {

		// 通常のデフォルト攻撃と同じ
		this.RecvDefaultAct( res );
	}

	/// <summary>
	/// 特に権限無し
	/// </summary>
	public bool Permission( ConnectData resData ) {

		return true;
	}

	/// <summary>
	/// 全員はOK
	/// </summary>
	/// <param name="data"></param>
	private void RecvAskUseOrb( System.Collections.IDictionary res ) {

		// 権限確認
		ConnectData resData = new ConnectData();
		// Values are parsed here only for the permission check; on approval RecvDefaultAct parses
		// res again and queues that copy.
		int temp = 0;
		int temp2 = 0;
		int temp3 = 0;
		// A failed int.TryParse leaves 0, so a missing actor or target becomes connection index 0
		// before conversion.
		int.TryParse( dbUtil.GetString( res , "actor" , null ) , out temp );
		int.TryParse( dbUtil.GetString( res , "target" , null ) , out temp2 );
		int.TryParse( dbUtil.GetString( res , "actKind" , null ) , out resData.actKind );
		resData.skill = dbUtil.GetString( res , "skill" , null );
		resData.userCode = dbUtil.GetString( res , "userCord" , null );
		long.TryParse( dbUtil.GetString( res , "OrbId" , null ) , out resData.orbId );
		int.TryParse( dbUtil.GetString( res , "OrbCate" , null ) ,out temp3 );
		resData.orbCate = (eSKILL_CATEGORY)temp3;
		int.TryParse( dbUtil.GetString( res , "level" , null ) , out resData.level );
		resData.actor = this.ConToBtlIndex( temp );
		resData.target = this.ConToBtlIndex( temp2 );
		// Fallbacks are seed 17, no cutting, and -1 for the cutting target unit.
		resData.seed = dbUtil.GetInt( res , "seed" , 17 );
		resData.isCutting = dbUtil.GetInt( res , "isCutting" , 0 ) == 1;
		resData.cuttingTargetUnitNo = dbUtil.GetInt( res , "cuttingTargetUnitNo" , -1 );

		// 権限チェック
		if ( cbPermission( resData ) ) {

			// 通信通知
			this.RecvDefaultAct( res );
		}
	}

	/// <summary>
	/// オーブキャンセルの通知
	/// </summary>
	/// <param name="target"></param>
	public void MultiSendOrbCancel( eBATTLE_INDEX target , string skill = null ) {

		this.exchange.MultiSendOrbCancel( (int)target , skill );
	}

	/// <summary>
	/// オーブキャンセルの通知受信
	/// </summary>
	/// <param name="res"></param>
	private void RecvOrbCancel( System.Collections.IDictionary res ) {

		var target = -1;
		// TryParse writes 0 on failure, so a missing target turns out as battle index 0, not -1.
		int.TryParse( dbUtil.GetString( res,"target" , null ) , out target );

		var skill = dbUtil.GetString( res , "skill" , string.Empty );

		if ( this.cbCancelOrb != null ) {

			this.cbCancelOrb( (eBATTLE_INDEX)target , skill );
		}
	}

	/// <summary>
	/// ターゲット選択状態の送信
	/// </summary>
	/// <param name="m_isTargetting"></param>
	/// <param name="m_targetOrder"></param>
	private class SendTargetQueue {
		public bool isTargetting;
		public int targetOrder;

		public SendTargetQueue( bool isTargetting , int targetOrder ) {
			this.Set( isTargetting , targetOrder );
		}

		public void Set( bool isTargetting , int targetOrder ) {
			this.isTargetting = isTargetting;
			this.targetOrder = targetOrder;
		}
	}
	/// <summary>
	/// Holds only the latest pending target state; each newer call overwrites it.
	/// </summary>
	private SendTargetQueue _sendTargetQueue;
	private bool _sendTarget = false;
	/// <summary>
	/// Only one target send is outstanding at a time, cleared when RecvSelectTarget sees this
	/// client's own message come back.
	/// </summary>
	public void MultiSendTarget( bool m_isTargetting , int m_targetOrder ) {
		// 送信中なら後で送る
		if( _sendTarget ){
			// 保存して後で送る
			if( _sendTargetQueue == null )
				_sendTargetQueue = new SendTargetQueue( m_isTargetting , m_targetOrder );
			_sendTargetQueue.Set( m_isTargetting , m_targetOrder );
			return;
		}
		MultiSendTarget( GetMyConnectIndex() , m_isTargetting , m_targetOrder );
		_sendTarget = true;
	}

	/// <summary>
	/// ターゲット状態をコールバック
	/// </summary>
	/// <param name=""></param>
	public void MultiSendTarget( int actor , bool m_isTargetting , int m_targetOrder ) {

		this.exchange.MultiSendTarget( actor , m_isTargetting , m_targetOrder );
	}

	/// <summary>
	/// ターゲット選択情報を受け取るコールバックをセット
	/// </summary>
	/// <param name="cb"></param>
	public void SetSelectTargetCb( CBTargetRecv cb ) {

		this.cbTargetRecv = cb;
	}

	/// <summary>
	/// ターゲット選択情報を処理
	/// </summary>
	/// <param name="res"></param>
	private void RecvSelectTarget( System.Collections.IDictionary res ) {

		int temp = 0;
		int temp2 = 0;
		int temp3 = 0;
		int.TryParse( dbUtil.GetString( res , "actor" , null ) , out temp );
		int.TryParse( dbUtil.GetString( res , "isTarget" , null ) , out temp3 );
		int.TryParse( dbUtil.GetString( res , "targetOrder" , null ) , out temp2 );

		if ( this.cbTargetRecv != null ) {
			this.cbTargetRecv(
				this.ConToBtlIndex( temp ) ,
					( temp3 == 1 ? true : false ) ,
					temp2 );
		}

		// The echo check compares the raw connection index with our own before sending the queued
		// state.
		if( _sendTarget && temp == GetMyConnectIndex() )
		{
			_sendTarget = false;
			if( _sendTargetQueue != null )
			{
				MultiSendTarget( _sendTargetQueue.isTargetting , _sendTargetQueue.targetOrder );
				_sendTargetQueue = null;
			}
		}
	}

	/// <summary>
	/// オーブ移動指示コールバックセット
	/// </summary>
	/// <param name="cb"></param>
	public void SetMoveOrbCb( CBMoveOrb cb ) {

		this.cbMoveOrb = cb;
	}

	/// <summary>
	/// オーブ移動
	/// </summary>
	/// <param name="orbIdx"></param>
	public void MultiSendMoveOrb( int orbIdx ) {

		// Sends with the local connection index as actor.
		this.MultiSendMoveOrb( GetMyConnectIndex() , orbIdx );
	}

	/// <summary>
	/// オーブ移動
	/// </summary>
	/// <param name="actor"></param>
	/// <param name="orbIdx"></param>
	public void MultiSendMoveOrb( int actor , long orbIdx ) {

		this.exchange.MultiSendMoveOrb( actor , orbIdx );
	}


	/// <summary>
	/// オーブ移動情報受け取り
	/// </summary>
	/// <param name="res"></param>
	private void RecvMoveOrb( System.Collections.IDictionary res ) {

		int actor = 0;
		long orbIdx = 0;

		int.TryParse( dbUtil.GetString( res , "actor" , null ) , out actor );
		long.TryParse( dbUtil.GetString( res , "orbIdx" , null ) , out orbIdx );

		if ( this.cbMoveOrb != null ) {

			// 自キャラからの場合は移動させる必要がないため
			if ( !SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara( (eBATTLE_INDEX)actor ) ) {

				this.cbMoveOrb(
					(int)this.ConToBtlIndex( actor ) ,
					orbIdx 
				);
			}
		}
	}


	/// <summary>
	/// オーブの回転速度を送る
	/// </summary>
	/// <param name="actor"></param>
	public void SendOrbGauge( int actor , string gaugeList ) {

		this.exchange.SendOrbGauge( actor , gaugeList );
	}

	/// <summary>
	/// コールバック設定
	/// </summary>
	/// <param name="cb"></param>
	public void SetOrbGaugeCb( CBOrbGauge cb ) {

		this.cbOrbGauge = cb;
	}

	/// <summary>
	/// オーブの回転速度受け取り
	/// </summary>
	/// <param name="res"></param>
	private void RecvOrbGauge( System.Collections.IDictionary res ) {

		var actor = 0;
		// The fallback "0" makes a missing actor 0; the actor is passed on as received, without
		// ConToBtlIndex.
		int.TryParse( dbUtil.GetString( res , "actor" , "0" ) , out actor );

		var gaugeList = dbUtil.GetString( res , "gaugeList" , string.Empty );

		if ( this.cbOrbGauge != null ) {

			this.cbOrbGauge( actor , gaugeList );
		}
	}

	/// <summary>
	/// 早送りフラグのコールバック
	/// </summary>
	/// <param name="flag">CBへ、送信は戻り値</param>
	/// <returns>送信成功</returns>
	public bool MultiSendSpeedFlag(bool flag) {

		// マルチ以外は成功扱い
		if ( this.cbSpeedFlag == null ) {

			// With no speed callback registered nothing is sent and the result is the negation of
			// flag; with one, flag is sent and returned as is.
			return !flag;
		}

		// ここから送信する
		this.exchange.MultiSendSpeedFlag(flag);

		// 送信成功
		return flag;
	}

	/// <summary>
	/// 早送りフラグ受け取り
	/// </summary>
	/// <param name="res"></param>
	private void RecvSpeedFlag(System.Collections.IDictionary res) {
		if (cbSpeedFlag != null) {
			// Only the value 1 means fast-forward; a missing key gives 0 and so false.
			bool isFastForward = dbUtil.GetInt(res, "flag", 0) == 1 ? true : false;
			cbSpeedFlag(isFastForward);
		}
	}

	/// <summary>
	/// These numbers travel as actKind, and value 4 is unused; renumbering changes how queued
	/// entries are read.
	/// </summary>
	public enum CommandKind {
		DoDefAtk,		// 0 標準攻撃
		UseOrb,			// 1 オーブ進入
		DoUseOrb,		// 2 オーブ発動
		DoUseSkill,		// 3 スキル発動
		EndBattle = 5,	// 5 バトル終了
		TurnChange,		// 6 ターン切り替え
	};


	public void MultiSendSceneFlag(CommandKind cmd) {
		this.exchange.MultiSendSceneFlag((System.Enum)cmd);
	}
	private void RecvSceneFlag(System.Collections.IDictionary res) {
		// Queues an entry carrying only actKind; a missing key gives 0, which equals DoDefAtk.
		int actKind = dbUtil.GetInt(res, "actKind", 0);
		ConnectData recData = new ConnectData();
		recData.actKind= actKind;
		receiveData.Add(recData);
	}

	public void MultiSendSyncHp(string hpList)
    {
        this.exchange.MultiSendSyncHp(hpList);
    }

	private void RecvSyncHP(System.Collections.IDictionary res)
    {
        if (this.cbSyncHp != null)
        {
            var hpList = dbUtil.GetString(res, "hpList", string.Empty);
            cbSyncHp(hpList);
        }
    }

    private void RecvTurnChange(System.Collections.IDictionary res)
    {
        // Key spelling differs between fields, so the sender must use these exact names.
        int turnFlag = dbUtil.GetInt(res, "TurnFlag", 0);
        int turnCount = dbUtil.GetInt(res, "TurnCount", 0);

        int turnCt = dbUtil.GetInt(res, "turnCt", 0);
        int bossTurnCt = dbUtil.GetInt(res, "bossTurnCt", 0);

        ConnectData recData = new ConnectData();
        recData.actKind = (int)CommandKind.TurnChange;
        // Packs the four values as comma-separated text, e.g. flag 1, count 3, turnCt 2,
        // bossTurnCt 5 gives "1,3,2,5", queued under TurnChange (6).
        recData.str = turnFlag.ToString() + "," + turnCount.ToString() + "," + turnCt + "," + bossTurnCt;
        receiveData.Add(recData);

    }


    public void MultiSendTurnChange(int turnFlag, int turnCount, int turnCt, int bossTurnCt) {
        this.exchange.MultiSendTurnChange(turnFlag, turnCount, turnCt, bossTurnCt);
    }

	private void RecvOrbEnemy(System.Collections.IDictionary res) {
		int actor = dbUtil.GetInt(res, "actor" , 0 );
		string skillId = dbUtil.GetString(res, "skillId" , string.Empty );
		string recastStr = dbUtil.GetString(res, "recast", string.Empty);
		float recast = 0.0f;
		// A missing or non-numeric recast parses as 0.
		float.TryParse(recastStr, out recast);

		if ( this.cbOrbEnemy != null ) {
			cbOrbEnemy(actor, skillId , recast );
		}
	}


	public void MultiSendOrbEnemy(int actor, string skillId , float recast ) {
		this.exchange.MultiSendOrbEnemy(actor, skillId , recast );
	}

    public void RecvOverKill(System.Collections.IDictionary res)
    {
        int overKillFlag = dbUtil.GetInt(res, "flag", 0);
        cbOverKill(overKillFlag);
    }

    public void MultiSendOverKill(int flag)
    {
        this.exchange.MultiSendOverKill(flag);
    }

	/// <summary>
	/// 自分の情報をもってくる
	/// </summary>
	/// <returns></returns>
	public PlayerInfo GetMySelf() {

		return this.mySelf;
	}

	public eBATTLE_INDEX GetMyBattleIndex() {

		// Needs mySelf, which MultiMissionStart sets.
		return this.ConToBtlIndex( this.mySelf.index );
	}

	public int GetMyConnectIndex() {

		return this.mySelf.index;
	}

	public bool IsMyChara( eBATTLE_INDEX index ) {

		// Member slot is index + 1, and only the user code is compared, so every slot of the local
		// user counts as its own.
		var member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1 , (1+(int)index) );

		if ( this.GetMySelf() != null && member != null ) {

			if ( member.userid == this.GetMySelf().userCode ) {

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// 自分の情報をメンバ化
	/// </summary>
	private PlayerInfo mySelf;

	/// <summary>
	/// コールバック集
	/// </summary>
	private CBTargetRecv cbTargetRecv;
	private CBMoveOrb cbMoveOrb;
	public	CBOrbGauge cbOrbGauge;

	/// <summary>
	/// Created by CreateExchange; send methods other than BusyTime, IsBusy and ExchangeClear use it
	/// without a null check.
	/// </summary>
	private SubConnectExchange exchange;

	/// <summary>
	/// 通信クラスのインスタンスアクセス
	/// </summary>
	/// <returns></returns>
	private MultiPlayMng singleton {

		get {

			return MultiPlayMng.instance;
		}
	}
}
