/*
 * Keeps one WebSocket connection for multiplayer, the queue of received messages and the roster of
 * players. Connect starts the ReConnect coroutine, which builds a socket from url and retries
 * while NetState is not Close. The socket handlers only set flags, bump counters and push into
 * synchronized queues. Update acts on them each frame: it runs the stored callbacks and hands
 * parsed messages to CBReceived. Outgoing data is built in sendData through CreateProtocol and
 * AddParam, then serialized by SendMsg and written in call order by SendCoroutine.
 */
using System.Collections.Generic;
using System;
using WebSocketSharp;
using MiniJSON;
using System.Collections;

/// <summary>
/// マルチプレイ管理
/// </summary>
public class MultiPlayMng : SingletonMonoBehaviour<MultiPlayMng> {

    /// <summary>
    /// WebSocket制御用
    /// </summary>
    WebSocket ws;

	/// <summary>
	/// 受信用リセットキュー
	/// </summary>
	Queue messageQueue;
	/// <summary>
	/// Filtered copy for GetMessageLog. OnMessage leaves out messages containing LogOff,
	/// SS_PLAYER_LEAVE or SS_PLAYER_LIVE, but MessgePush adds everything.
	/// </summary>
	Queue messageLog;
	int LogCount;

    /// <summary>
    /// 接続先URL
    /// </summary>
    public string url = string.Empty;
    //! サーバID
    public string en = string.Empty;
    //! Websocket サーバ
    public string sRoomName = string.Empty;
    //! Websocket サーバ
    public string sSocketUrl = string.Empty;
    //! Websocket サーバ
    public string sSocketSubPort = string.Empty;

    /// <summary>
    /// 接続完了コールバック
    /// </summary>
    Action<IDictionary> CBReceived;
    /// <summary>
    /// Update runs CEReceived once after the first open and then drops it. CEReConnect runs on
    /// every later open and is kept. CERetryErrorEnd runs when OnError gives up.
    /// </summary>
    Action CEReceived;
    Action CEReConnect;
    Action CERetryErrorEnd;
    /// <summary>
    /// Has capacity MaxPlayer but starts empty. IsNextTurn counts its true entries.
    /// </summary>
    List<bool> turnList;

    /// <summary>
    /// Socket handlers raise bInitOpen and bRetryErrorEnd, and Update clears them after running the
    /// matching callback. bReInit marks a reconnect after a close, during which pending sends stop
    /// waiting.
    /// </summary>
    bool bInitOpen;
    bool bReInit;
    bool bRetryErrorEnd;
    public bool isMulti;
    public bool bKick;
    public bool bSyncOk;

    /// <summary>
    /// オブジェクト受信同期
    /// </summary>
    public List<string> isSync = new List<string>( );

	/// <summary>
	/// 送信用リスト
	/// </summary>
	Dictionary<string, Dictionary<string,object>> sendData = new Dictionary<string, Dictionary<string,object>>( );

    /// <summary>
    /// 通信状態用列挙
    /// </summary>
    public enum eNetState
    {
        /// <summary>
        /// Close means no connection is wanted and ends ReConnect and every SendCoroutine. Connect
        /// means a socket is being set up or retried. Open is set by OnOpen and is the only state
        /// in which SendCoroutine writes.
        /// </summary>
        Close = 0,
        Connect,
        Open
    }
    /// <summary>
    /// 通信状態管理
    /// </summary>
    public eNetState NetState{
		get;
		private set;
	}

    /// <summary>
    /// 送信条件用列挙
    /// </summary>
    public enum eSendMode
    {
        All = 0,
        Host,
        Child
    }

    /// <summary>
    /// 送信条件
    /// </summary>
    public eSendMode SendMode{
		get;
		private set;
	}

    /// <summary>
    /// 送受信リトライ
    /// </summary>
    int RetryCount;

    /// <summary>
    /// 再接続フラグ
    /// </summary>
    public bool bReConnect;

    /// <summary>
    /// プレイヤーリスト
    /// </summary>
    public Dictionary<PlayListKey,PlayerInfo> playerList = new Dictionary<PlayListKey, PlayerInfo>();
    /// <summary>
    /// MaxPlayer caps how many turnList entries IsNextTurn reads. StartPlayer is the roster size
    /// IsReady needs.
    /// </summary>
    readonly int MaxPlayer = 4;
    readonly int StartPlayer = 2;

	/// <summary>
	/// Non-null while a ReConnect loop is alive, which stops StartReConnect from starting a second
	/// one.
	/// </summary>
	System.Collections.IEnumerator m_ReConnectCor;

	/// <summary>
	/// SendAddNo is the next number SendMsg hands out, and SendNowNo is the number whose turn it is
	/// to be written.
	/// </summary>
	int SendAddNo;
	int SendNowNo;
    
    /// <summary>
    /// 受信ログを返却する
    /// </summary>
    public Queue GetMessageLog()
    {
        return messageLog;
    }

    public string serializeTmp = string.Empty;

    /// <summary>
    /// 受信カウント数を返却する
    /// </summary>
    public int GetLogCount()
    {
        return LogCount;
    }

    /// <summary>
    /// メッセージ疎通受信クリア.
    /// </summary>
    public void MessgeClear()
    {
        messageQueue.Clear();
        messageLog.Clear();
    }

	/// <summary>
	/// Injects a message as if it had been received. Update will parse it and pass it to
	/// CBReceived, and it enters the log unfiltered.
	/// </summary>
	public void MessgePush( string messge )
	{
        messageQueue.Enqueue(messge);
        messageLog.Enqueue(messge);
	}

    /// <summary>
    /// 受信ログ及びカウント数を初期化する
    /// </summary>
    public void InitLog()
    {
        LogCount = 0;
        isSync.Clear();
        MessgeClear();
    }

    /// <summary>
    /// 初期化用通信ルーチン(ソロからマルチ変更用)
    /// </summary>
    public void initMulti()
    {
        isMulti = false;
        bKick = false;
        bReInit = false;

    }

    protected override void Awake()
    {
        base.Awake();

        NetState = eNetState.Close;
        // Synchronized because socket handlers enqueue while Update dequeues.
        messageQueue = Queue.Synchronized(new Queue());
        messageLog = Queue.Synchronized(new Queue());

        turnList = new List<bool>( MaxPlayer );
    }

    void Start()
    {
    }

    /// <summary>
    /// 定期更新
    /// </summary>
    void Update()
    {
        // Flag handling sits before the queue lock so that it still runs in frames where the empty
        // queue returns early.
        if ( bInitOpen )
        {
            // CEReceived is cleared after its single call, so every later open falls through to
            // CEReConnect.
            if ( CEReceived != null )
            {
                CEReceived();
                CEReceived = null;
            }
            else if( CEReConnect != null )
            {
                CEReConnect();
            }
            bReInit = false;
            bInitOpen = false;
        }

        if (bRetryErrorEnd)
        {
            if (CERetryErrorEnd != null)
            {
                CERetryErrorEnd();
            }
            bRetryErrorEnd = false;
        }

        // Locking SyncRoot keeps the count check and the dequeue together. At most one message is
        // handled per frame, so a burst of 5 takes 5 frames.
        lock( messageQueue.SyncRoot )
        {
            if (messageQueue.Count == 0)
            { return; }

            var e = messageQueue.Dequeue();
            if (e != null)
            {
                var msg = e as string;
                // LogCount grows unless "LogOff" appears after the first character or the message
                // carries SS_PLAYER_LEAVE or SS_PLAYER_LIVE.
                if (msg.IndexOf("LogOff") <= 0)
                {
                    if (msg.IndexOf("SS_PLAYER_LEAVE") < 0 && msg.IndexOf("SS_PLAYER_LIVE") < 0)
                    {
                        LogCount++;
                    }
                }
                // Text that doesn't parse to a JSON object is dropped after counting.
                var data = Json.Deserialize(msg) as IDictionary;

                if (data != null && CBReceived != null)
                {
                    CBReceived(data);
                }
            }
        }
    }

    /// <summary>
    /// サーバー接続
    /// </summary>
    public void Connect( Action<IDictionary> CBFunc, Action CEFunc )
    {
        // Does nothing while a socket exists, so repeated calls keep the first callbacks. Setting
        // bReConnect to false makes ReConnect create a socket on its first pass.
        if (ws == null)
        {
            CBReceived = CBFunc;
            CEReceived = CEFunc;
            
            bReConnect = false;
            if( NetState == eNetState.Close )
            {
                NetState = eNetState.Connect;
                StartReConnect();
            }
        }
    }

    public void SetReConnect( Action CEFunc )
    {
        CEReConnect = CEFunc;
    }

    void StartReConnect()
    {
        if (m_ReConnectCor == null)
        {
            m_ReConnectCor = ReConnect();
            CoroutineMng.Start( m_ReConnectCor );
        }
    }

    void StopReConnect()
    {
        if (m_ReConnectCor != null)
        {
            CoroutineMng.Stop( m_ReConnectCor );
            m_ReConnectCor = null;
        }
    }

    IEnumerator ReConnect()
    {
        // Runs once per frame until NetState is Close. A socket is built only when bReConnect is
        // false, which happens at start and after OnClose during Connect. The 1 s wait spaces
        // attempts, and url is read at each build, so a port rewritten by OnError applies to the
        // next attempt.
        while (NetState != eNetState.Close)
        {
            if (bReConnect == false)
            {
                bReConnect = true;
                ws = new WebSocket(url);
                ws.OnOpen += this.OnOpen;
                ws.OnMessage += this.OnMessage;
                ws.OnClose += this.OnClose;
                ws.OnError += this.OnError;
                ws.ConnectAsync();

                yield return new UnityEngine.WaitForSeconds( 1.0f );
            }
            else
            {
                yield return null;
            }
        }

        // Clearing the handle lets a later StartReConnect launch a fresh loop.
        m_ReConnectCor = null;
    }

    public void SetRetryErrorEnd(Action CEFunc)
    {
        CERetryErrorEnd = CEFunc;
    }

    /// <summary>
    /// サーバー切断
    /// </summary>
    public void Close()
    {
        if( ws == null )
        {
            NetState = eNetState.Close;
            return;
        }
		// NetState goes to Close before CloseAsync so that OnClose takes its final branch rather
		// than scheduling a reconnect. This also ends ReConnect and every waiting send.
		NetState = eNetState.Close;
		ws.CloseAsync ();
    }

    /// <summary>
    /// 接続情報の破棄
    /// </summary>
    public void Clear()
    {
        // Resets counters, queues, CBReceived and the roster. NetState, the socket and the other
        // callbacks are left unchanged.
        LogCount = 0;
		SendAddNo = 0;
		SendNowNo = 0;
        RetryCount = 0;
        messageQueue.Clear();
        messageLog.Clear();
        CBReceived = null;

        if( playerList != null )
        {
            playerList.Clear();
        }
    }

    string CreateUID()
    {
        return Guid.NewGuid().ToString("N");
    }

	/// <summary>
	/// 汎用データの作成と送信
	/// </summary>
	public void SendMsg( bool force = false )
    {
        // With empty sendData nothing is sent. While NetState is Close nothing is sent either way.
        if ( sendData != null )
        {
            if ( sendData.Count == 0 )
            { return; }
        }

        if( NetState == eNetState.Close )
        {
            if( ws == null )
            {
                return;
            }
        }
        else
		{
	        // Serializing now means clearing sendData later in CompleteMsg doesn't change the
	        // queued text. For example, three plain calls get numbers 0, 1 and 2, while a forced
	        // call uses up no number.
	        var js = Json.Serialize(sendData);
			CoroutineMng.Start( SendCoroutine( js, SendAddNo, force ) );
			if( force == false ){
				SendAddNo++;
			}
		}
    }

	System.Collections.IEnumerator SendCoroutine( string serialize, int SendNo, bool force )
	{
		bool bSend = false; //! メッセジを送信するかしないかフラグ
		bool bEnd = false;  //! 送信するにせよしないにせよルーチンを終了させるフラグ
		// force skips the ordering and the isSync wait, but still waits for Open.
		if( force )	bSend = true;
		while( NetState != eNetState.Close )
		{
            if (NetState == eNetState.Open )
			{
                // A numbered message is written only once isSync is empty and every earlier number
                // has gone; number 2 waits while SendNowNo is 0 or 1.
                if ( bReInit == false)
                {
                    if (isSync.Count == 0 && SendNo == SendNowNo)
                    {
                        bSend = true;
                    }
                }
                else
			    {
                    // During a reconnect the text is parked in serializeTmp and its number is
                    // given back. A forced message still reaches the write below if ws exists.
                    if (force == false)
                    {
                        SendAddNo--;
                    }

                    serializeTmp = serialize;
                    bEnd = true;

                }
                if (bSend && ws != null )
                {
                    ws.Send( serialize );
					// Advancing SendNowNo releases the coroutine holding the next number.
					if( force == false ){
						SendNowNo++;
					}
                    bEnd = true;
                }

                if (bEnd)
                {
                    break;
                }

            }
            // Polls every frame. Leaving the loop on Close drops the message unsent.
            yield return null;
		}
	}

    /// <summary>
    /// 送信準備用
    /// </summary>
    public bool SendWait( string uid )
    {
        return true;
    }

    /// <summary>
    /// 送信完了
    /// </summary>
    public void CompleteMsg( string uid )
    {
        // Clears sendData whatever uid is passed, which frees it for the next CreateProtocol.
        sendData.Clear();
    }
    
    /// <summary>
    /// プロトコルの作成
    /// </summary>
    public string CreateProtocol(string pid, Action<string> CBFunc)
    {
        // sendData must be empty, because Dictionary.Add throws if "m" or "d" already exists.
        // Before the callback runs it holds {"m":{"uid":…},"d":{"pid":pid}}, and CBFunc adds its
        // fields under "d" via AddParam.
        var uid = CreateUID();

        //! m の 生成
        sendData.Add("m", new Dictionary<string,object>());
        AddParam("m", "uid", uid);

        //! d の 生成
        sendData.Add("d",new Dictionary<string,object>());
        AddParam("d", "pid", pid);

        CBFunc("d");

        return "d";
    }

    /// <summary>
    /// 送信データ生成
    /// </summary>
    public void AddParam(string ParentKey, string key, object value)
    {
        Dictionary<string, object> parent = null;
        // An unknown parent key is ignored, and a repeated child key throws.
        if( sendData.TryGetValue( ParentKey, out parent ) ){
            parent.Add(key, value);
        }
    }

    /// <summary>
    /// 送信条件の確認
    /// </summary>
    public bool CheckSendMode(int sendMode, string userCode = null)
    {
        bool bRet = false;

        // The lookup prefers the host entry. All is true even for an unknown player. Host and
        // Child need a found player whose host flag matches, and an int outside the enum gives
        // false.
        var p = GetPlayer(userCode);

        switch( (eSendMode) sendMode )
        {
            case eSendMode.All:
                bRet = true;
                break;

            case eSendMode.Host:
                if( p == null )
                {
                    bRet = false;
                }
                else if( p.host == true )
                {
                    bRet = true;
                }
                break;

            case eSendMode.Child:
                if (p == null)
                {
                    bRet = false;
                }
                else if (p.host == false)
                {
                    bRet = true;
                }
                break;
        }

        return bRet;
    }

    #region コールバック通信

    void OnOpen( object sender, EventArgs e )
    {
        // Resets the retry budget and lets Update run the open callback on the frame loop.
        RetryCount = 0;
        bInitOpen = true;
        NetState = eNetState.Open;
    }

    void OnMessage( object sender, MessageEventArgs e )
    {
        // After Close, late messages are discarded.
        if( NetState == eNetState.Close ){
			return;
		}

        messageQueue.Enqueue(e.Data);
        if (e.Data.IndexOf("LogOff") < 0)
        {
            if (e.Data.IndexOf("SS_PLAYER_LEAVE") < 0 && e.Data.IndexOf("SS_PLAYER_LIVE") < 0 )
            {
                messageLog.Enqueue(e.Data);
            }
        }
    }

    void OnClose( object sender, CloseEventArgs e )
    {
        // While still in Connect, the socket is rebuilt by ReConnect and bReInit releases pending
        // sends. In any other state the close is final.
        ws = null;
        if (NetState == eNetState.Connect)
        {
            bReConnect = false;
            bReInit = true;
        }
        else
        {
            NetState = eNetState.Close;
        }
    }

    void OnError( object sender, ErrorEventArgs e )
    {
        bool bEnd = false;

        if (ws != null && ws.StatusCode == "404")
        {
            var aryHost = sSocketUrl.Split(':');
            aryHost[2] = sSocketSubPort;
            sSocketUrl = string.Join(":", aryHost);

            url = sSocketUrl + "/multibattle/" + UnityEngine.WWW.EscapeURL(sRoomName);
        }

        if (NetState == eNetState.Close)
        {
            bEnd = true;
        }

        if (bEnd == false)
        {
            // Errors 1 to 9 put the state back to Connect, and the tenth gives up. OnOpen resets
            // the count.
            RetryCount++;

            if (RetryCount < 10)
            {
                NetState = eNetState.Connect;
            }
            else
            {
                bEnd = true;
            }
        }


        if (bEnd == true)
        {
            // Close stops ReConnect and pending sends, and bRetryErrorEnd makes Update run
            // CERetryErrorEnd once.
            bReInit = false;
            bRetryErrorEnd = true;  //!再試行回数の制限
            NetState = eNetState.Close;
        }
    }

    #endregion

    #region プレイリスト操作
	
    /// <summary>
    /// 参加しているかどうか
    /// </summary>
	public bool IsJoin
	{
		get
		{
			if (playerList == null)return false;
			
			// CreateHostPlayer sets mySelf, but AddPlayer(string, long) does not.
			foreach(PlayerInfo info in playerList.Values){
				if( info.mySelf == true ){
					return true;
				}
			}
						
			return false;
		}
	}
	
    /// <summary>
    /// 参加人数が最小か
    /// </summary>
	public bool IsReady
	{
		get
		{
			if (playerList == null)return false;

            // For example, a host plus one other entry, npc or not, makes 2 entries and returns
            // true.
            if (playerList.Count < StartPlayer)
            {
                return false;
            }

			return true;
		}
	}

    /// <summary>
    /// 操作が一周したか
    /// </summary>
    public bool IsNextTurn
    {
        get
        {
            //!
            int onlineCount = 0;
            // For example, 3 enabled players and turnList [true, true, false, true] give 3 against
            // 3, so the result is true.
            foreach (PlayerInfo info in playerList.Values)
            {
                if( info.enable == false )
                {
                    continue;
                }
                ++onlineCount;
            }

            //!
            int judgeCount = 0;
            for (int i = 0; i < MaxPlayer && i < turnList.Count; ++i)
            {
                if (turnList[i] == false) { continue; }
                ++judgeCount;
            }

            return (onlineCount <= judgeCount);
        }
    }

    /// <summary>
    /// ホストプレイヤーの登録
    /// </summary>
    public void CreateHostPlayer(string userCode, long userId)
    {
        var key = new PlayListKey( userCode, userId );

        if (playerList.ContainsKey(key) == false)
		{
            // The host gets index 0 with host, enable and mySelf all true. An existing key is left
            // unchanged.
            PlayerInfo playerinfo = new PlayerInfo(userCode, true, true, true, 0, userId);
 			playerList.Add( key, playerinfo);
        }
    }

    /// <summary>
    /// プレイヤーの登録
    /// </summary>
    public void AddPlayer(string userCode, long userId)
    {
        var key = new PlayListKey( userCode, userId );

        if (playerList.ContainsKey(key) == false)
		{
            // index is the roster size at insertion, so after the host alone the next players get
            // 1, then 2.
            PlayerInfo playerinfo = new PlayerInfo(userCode, false, true, false, playerList.Count, userId);
			playerList.Add( key, playerinfo);
		}
	}

    /// <summary>
    /// プレイヤーの登録
    /// </summary>
    public void AddPlayer(PlayerInfo info)
    {
        // characterId fills the userId slot, matching the other add methods, which store the
        // passed id as characterId.
        var key = new PlayListKey( info.userCode, info.characterId );

		if (playerList.ContainsKey(key) == false)
		{
            playerList.Add( key, info );
		}
    }

    /// <summary>
    /// プレイヤーの削除
    /// </summary>
    public void RemovePlayer(string userCode)
    {
        // GetPlayerList returns playerList itself. Breaking right after Remove avoids continuing
        // enumeration of a modified Dictionary, which would throw, and only the first matching
        // entry is removed.
        var keys = GetPlayerList();

        if (keys != null)
        {
            foreach (var key in keys.Keys)
            {
                if (userCode == key.userCode)
                {
                    if (playerList.ContainsKey(key) == true)
                    {
                        playerList.Remove(key);
                        break;
                    }
                }
            }
        }
    }
	
    /// <summary>
    /// プレイヤーリストの取得
    /// </summary>
    public Dictionary<PlayListKey, PlayerInfo> GetPlayerList()
    {
        if (playerList == null) return null;

        return playerList;
    }

    /// <summary>
    /// プレイヤー情報の取得
    /// </summary>
    public PlayerInfo GetPlayer(string userCode, long userId)
    {
        if (playerList == null) return null;

        var key = new PlayListKey( userCode, userId );

        PlayerInfo playerInfo;
        if( playerList.TryGetValue( key, out playerInfo ) )
        {
            return playerInfo;
        }

        return null;
    }
	
    /// <summary>
    /// プレイヤー情報の取得
    /// </summary>
    public PlayerInfo GetPlayer(string userCode)
    {
        if (playerList == null) return null;

        PlayerInfo retData = null;
        // A later match replaces the first only if it is the host, so a host sharing a code with
        // another entry wins in either order.
        foreach (var key in playerList.Keys)
        {
            if (playerList[key].userCode == userCode)
            {
                //! ホストが存在したらホストを返す
                if (retData == null)
                {
                    retData = playerList[key];
                }
                else if (playerList[key].host == true)
                {
                    retData = playerList[key];
                }
            }
        }
        return retData;
    }

    /// <summary>
    /// プレイヤー情報の取得
    /// </summary>
    public PlayerInfo GetPlayer(int num)
    {
        foreach (var key in playerList.Keys)
        {
            if (playerList[key].index == num)
            {
                return playerList[key];
            }
        }
        return null;
    }
	
    /// <summary>
    /// ホストプレイヤー情報の取得
    /// </summary>
    public PlayerInfo GetHostPlayer()
    {
        if (playerList == null) return null;

        foreach (PlayerInfo playerInfo in playerList.Values)
        {
            if (playerInfo.host == true)
            {
                return playerInfo;
            }
        }

        return null;
    }
	
    /// <summary>
    /// プレイヤー番号の取得
    /// </summary>
    public int GetPlayerNumber(string userCode)
    {
        if (playerList == null) return -1;

        // Uses the same host-preferred rule and returns -1 when the code is absent.
        int retIndex = -1;
        foreach (var key in playerList.Keys)
        {
            if (playerList[key].userCode == userCode)
            {
                //! ホストが存在したらホストの番号を返す
                if (retIndex == -1)
                {
                    retIndex = playerList[key].index;
                }
                else if (playerList[key].host == true)
                {
                    retIndex = playerList[key].index;
                }
            }
        }
        return retIndex;
    }

    #endregion

    #region MonoBehavior

    /// <summary>
    /// 終了コールバック
    /// </summary>
    public override void OnDestroy()
    {
        Close();

        base.OnDestroy();
    }

    public int GetPlayerNum()
    {
        int count = 0;
        if (playerList != null)
        {
            foreach (var info in playerList.Values)
            {
                if (info.npc == false)
                {
                    count++;
                }
            }
        }
        return count;
    }

    public bool GetPlayerOnline(string userCode, bool lucky = false)
    {
        bool ret = false;

        PlayerInfo pi = GetPlayer(userCode);
        if (pi != null)
        {
            ret = GetPlayerOnline(pi.index, lucky);
        }
        return ret;
    }

    public bool GetPlayerOnline(int num, bool lucky = false)
    {
        bool ret = false;

        PlayerInfo host = GetHostPlayer();
        PlayerInfo pi = GetPlayer(num);

        if (pi != null)
        {
            // A disabled player still counts as online when lucky is false and it shares the
            // host's user code.
            if ( pi.enable == true )
            {
                ret = true;
            }
            else if ( lucky == false && host != null && host.userCode == pi.userCode )
            {
                ret = true;
            }
        }
        return ret;
    }
    #endregion



    #region バックグランド対処

    ///  <summary>
    ///  バックグランド対処
    ///  </summary>
    public void iosDidEnterBackground()
    {
        if( isMulti )
        {
            Close();
        }
    }

    #endregion

}
