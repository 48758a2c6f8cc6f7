/*
 * Runs the client side of a multiplayer room session on top of MultiPlayMng. Connect builds the
 * socket URL, resets the guest party slots and opens the connection. OnRecvMsg takes every
 * incoming batch and sends each message, by its pid, to a Recv handler. Those handlers update the
 * shared player list, party slots and session data, and many reply with a protocol whose lambda
 * adds parameters, sends and marks itself complete. Flags such as bSyncuser, bMissionOK,
 * bChangeOff and bReady decide which handlers act, guarded coroutines run the timed loops, and
 * failures go to MultiErrorEnd.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Earth.Json;

/// <summary>
/// The fields hold the session's phase flags and coroutine handles. Each coroutine field also marks
/// that coroutine as running: it is set when the coroutine starts and nulled by the coroutine
/// itself or by its Stop method.
/// </summary>
public class euiMulti : euiScene {
	#region enum
	/// <summary>
	/// Values passed as the first argument to the battle UI host-flag and NPC setters; Init sets
	/// Gps to UNUSED.
	/// </summary>
	public struct eGPS {
		public const int USE = 0;
		public const int UNUSED = 1;

		public const int VALUE_MAX = 2;
	}
	#endregion


	#region struct
	/// <summary>
	/// Baggage entry sent in CH_PLAYER_FOOD_GET. ToString gives a JSON member list without braces,
	/// so id "a" with num 3 gives "id":"a","num":3.
	/// </summary>
	public struct simpleitemList{
		public string id;
		public int    num;
		public simpleitemList( string id , int num ){
			this.id  = id;
			this.num = num;
		}
		public override string ToString(){
			StringBuilder sb=new StringBuilder();
			sb.Append( "\"id\":\"" );
			sb.Append( this.id );
			sb.Append( "\""        );
			sb.Append( "," );
			sb.Append( "\"num\":" );
			sb.Append( this.num.ToString() );
			return sb.ToString();
		}
	}
	#endregion


	#region delegate
	/// <summary>
	/// Signature of the stamp playback callback. Init binds it to the stamp scene's StampPlay, and
	/// RecvStamp calls it with the sender and the stamp id.
	/// </summary>
	public delegate void CBStampRecv(string userCode,string stampId);
	#endregion

	#region const
	/// <summary>
	/// Set to the local user code when this client creates the room as host.
	/// </summary>
	private string m_StoryLeaderId;
	#endregion

	public int Gps { get; set; }
	/// <summary>
	/// Party 0 order of the character taken into the room; HostPlayer and ChildPlayer treat 0 as 1.
	/// </summary>
	public int charaOrder { get; set; }

	public string StoryLeader{
		get { return m_StoryLeaderId; }
		set { m_StoryLeaderId=value; }
	}
	/// <summary>
	/// True from the start of an equipment cycle in SetAvatar until IsEquipLoad reports every
	/// player loaded; a new SetAvatar run waits while it is set.
	/// </summary>
	private bool bAvatarSet;
	/// <summary>
	/// Set while a SetAvatar run is queued behind an unfinished cycle, so RecvAvatarEquip starts no
	/// second run in the meantime.
	/// </summary>
	private bool bAvatarNext;
	/// <summary>
	/// Raised by RecvPlayerFoodGet; SetAvatar clears it, sends its baggage and waits for it to rise
	/// again.
	/// </summary>
	private bool bItemFoodSet;
	/// <summary>
	/// True during the lobby phase. Connect sets it and SetupMissionCoroutine clears it once the
	/// mission starts, and many handlers pick lobby or in-mission behaviour by it.
	/// </summary>
	private bool bSyncuser;
	/// <summary>
	/// Set by RecvLogPush, which ends the request loop in ReqestLog.
	/// </summary>
	private bool bLogPushOk;
	/// <summary>
	/// Set when the server echoes this client's reconnect enter. It ends ReConnectCoroutine, which
	/// then clears it again.
	/// </summary>
	private bool bReConnectOk;
	/// <summary>
	/// Follows the host's standby state; RoomLeaveCoroutine holds back member removal while it is
	/// true.
	/// </summary>
	private bool bReady;
	/// <summary>
	/// Set by the incentive or change-off messages. After that, leaves are ignored and the
	/// keepalive coroutine exits.
	/// </summary>
	private bool bChangeOff;
	/// <summary>
	/// Set when HC_MULTI_START_OK arrives. SetupMissionCoroutine waits on it, and the host answers
	/// re-requests only once it is set.
	/// </summary>
	private bool bMissionOK;
	/// <summary>
	/// Counts pending player-list pushes. RecvPlayerListGet increments it, RecvPlayerListPush
	/// decrements it, and RoomLeaveCoroutine waits until it drops to zero or below.
	/// </summary>
	public  int bListPush;
	/// <summary>
	/// Seconds since the last keepalive for this client; CoroutineLive adds frame time to it and
	/// RecvLive resets it.
	/// </summary>
	private float LiveTime;
	private euiStamp stampScene;
	/// <summary>
	/// Filled by SendBaggageUpdate and handed to SubPartyUI.SetupMission when the mission begins.
	/// </summary>
	private List<infoItem> InfoItem = new List<infoItem>();
	private List<string> InfoFood = new List<string>();
	private IEnumerator m_ReConnectCor;
	/// <summary>
	/// User codes from the incentive message's firstContactUser list; Unload clears the list and
	/// sets it to null.
	/// </summary>
	private List<string> m_FirstContactUser=new List<string>();
	public List<string> firstContactUser {
		get{ return m_FirstContactUser; }
	}

	public int firstContactBonus { get; set; }
	/// <summary>
	/// Goal message kept by RecvMultiGoal. RecvMultiGetIncentive reads per-player reward lists from
	/// it, so the goal must arrive before the incentive.
	/// </summary>
	private IDictionary tmpGoalRes;
	private IEnumerator m_SetAvatarCor;
	private IEnumerator m_CoroutineLive;

	#region StampCallBack
	public void SetStampCallBack(CBStampRecv cb){ cbStampRecv = cb; }
	private CBStampRecv	cbStampRecv = null;
	#endregion

	private IEnumerator m_SuspendResumeCor;

	private IEnumerator m_ReqestLogCor;

	/// <summary>
	/// Foods seen at the last room sync; chkSyncUser compares against them to decide whether
	/// syncuser must run again.
	/// </summary>
	private List<string> backupFood=new List<string>();

	/// <summary>
	/// Leave dialog message keys, indexed by the numeric value of eMULTI_LEAVE_ERROR in
	/// WaitDispLeaveDialog.
	/// </summary>
	private string[] leaveError = new string[] {
		"SYS_MULTI_LEAVE_NONE",
		"SYS_MULTI_LEAVE_KICK",
		"SYS_MULTI_LEAVE_BREAKUP",
		"SYS_MULTI_LEAVE_TIMEUP",
		"SYS_MULTI_LEAVE_ROOM",
		"SYS_MULTI_ROOM_ENTER_NOT_STATUS",
		"SYS_MULTI_ROOM_FULL",
		"SYS_MULTI_LEAVE_MAX",
	};

	private IEnumerator					m_IsEquipLoadCor;
	private IEnumerator					m_MissionStartCor;
	private IEnumerator					m_WaitDispLeaveDialog;

	/// <summary>
	/// Stops every coroutine before Unload, so none keeps touching player data or dialogs after the
	/// scene state is reset.
	/// </summary>
	protected override void FinalizeScene() {
		// コルーチンの停止
		FinalizeCoroutine();

		Unload();
	}

	/// <summary>
	/// Each Stop method does nothing when its field is null and nulls the field after stopping, so
	/// this may run more than once.
	/// </summary>
	private void FinalizeCoroutine() {
		StopWaitDispLeaveDialogCor();
		StopReconectCor();
		StopMissionStartCor();
		StopRequestLog();
		StopCoroutinLive();
		StopSetAvatar();
		StopSuspendResumeCoroutine();
		StopIsEquipLoadCor();
	}

	/// <summary>
	/// isInit stays false while Init and Load run and turns true before the first yield.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = false;
		Init();
		Load();
		isInit = true;
		yield return null;
	}

	/// <summary>
	/// Does nothing when the visibility is unchanged; showing calls FadeOut and hiding calls
	/// FadeIn, both with 0.375.
	/// </summary>
	protected override void SetVisible(bool visible) {
		if( m_visible == visible ){
			return;
		}
		m_visible = visible;

		if( visible ){
			nguiMng.instance.FadeOut( this , 1.0f, 0.375f );
		}else{
			nguiMng.instance.FadeIn( this , 0.375f );
		}
	}

	private void Load() {
		LoadStamp();
	}

	/// <summary>
	/// Tears down in a fixed order: stamp sprites, the stamp scene, the first-contact users, the
	/// phase flags, the location service, the baggage caches, and last the message log and room
	/// name held by MultiPlayMng.
	/// </summary>
	private void Unload() {
		UnloadStamp();

		if( stampScene != null ){
			stampScene.EndScene();
			stampScene=null;
		}

		if( m_FirstContactUser != null ){
			m_FirstContactUser.Clear();
			m_FirstContactUser=null;
		}

		this.bSyncuser=false;
		this.bReConnectOk=false;
		this.bReady=false;
		this.bChangeOff=false;
		this.bMissionOK=false;
		this.bListPush=0;

		Input.location.Stop ();

		InfoItem.Clear();
		InfoFood.Clear();

		MultiPlayMng.instance.InitLog();
		MultiPlayMng.instance.sRoomName=string.Empty;
	}

	/// <summary>
	/// Loads one sprite for each owned stamp, finding its file name through the stamp master by id.
	/// A null owned list skips loading, and UnloadStamp walks the same list to release the sprites.
	/// </summary>
	private void LoadStamp() {
		List<entityEmotionalStampMast> haveList=dbEmotionalStampMast.instance.GetHave();
		if( haveList == null ){
			return;
		}
		foreach( entityEmotionalStampMast data in haveList ){
			entityEmotionalStampMast mast=dbEmotionalStampMast.instance.Get( data.id );
			LoadSprite( mast.fileName );
		}
	}

	private void UnloadStamp() {
		List<entityEmotionalStampMast> haveList=dbEmotionalStampMast.instance.GetHave();
		if( haveList == null ){
			return;
		}
		foreach( entityEmotionalStampMast data in haveList ){
			entityEmotionalStampMast mast=dbEmotionalStampMast.instance.Get( data.id );
			UnloadSprite( mast.fileName );
		}
	}

	/// <summary>
	/// Starts with GPS unused, creates the stamp overlay and clears a force-end flag left by an
	/// earlier session.
	/// </summary>
	private void Init() {
		Gps = eGPS.UNUSED;

		// スタンプの生成と初期化
		this.stampScene = nguiMng.instance.AddMissingScene<euiStamp>();
		if( this.stampScene != null ){
			// スタンプを再生するコールバックを設定
			this.SetStampCallBack( new CBStampRecv( this.stampScene.StampPlay ) );
			// レンダーキューの設定
			this.stampScene.renderQueue = nguiMng.instance.GetRenderQueue <euiEffectBunch>() + 50;
			// 生成
			this.stampScene.StartScene();
			// 可視化
			this.stampScene.Disp();
		}
		SubPartyMng.instance.m_isForceEndMulti=false;
	}

	/// <summary>
	/// Connect callback for the room creator. It registers the local user as host with the
	/// character at party 0, order charaOrder, and makes it story leader. It then sends
	/// SS_PLAYER_CREATE, followed by SS_PLAYER_STATUS with isSearch false.
	/// </summary>
	private void HostPlayer(){
		if( charaOrder == 0 ){
			charaOrder=1;
		}
		entityMember mem=dbMember.instance.GetMember( 0 , charaOrder );

		// 自分をプレイヤーリストに追加
		MultiPlayMng.instance.CreateHostPlayer( dbUser.instance.GetUserCode() , mem.characterId );
		StoryLeader=dbUser.instance.GetUserCode();

		MultiPlayMng.instance.CreateProtocol( "SS_PLAYER_CREATE" , (string ParentKey) => {
			MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
			MultiPlayMng.instance.AddParam( ParentKey , "CharacterNo" , mem.characterId );
			MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );
			// FirstEnter true comes back in the echoed create, and RecvInitList passes it on in
			// CH_PLAYER_LIST_GET.
			MultiPlayMng.instance.AddParam( ParentKey , "FirstEnter" , true );
			MultiPlayMng.instance.AddParam( ParentKey , "e" , MultiPlayMng.instance.en );

			// サーバーに送信
			MultiPlayMng.instance.SendMsg();
			// リクエスト完了通知
			MultiPlayMng.instance.CompleteMsg( ParentKey );
		} );
		MultiPlayMng.instance.CreateProtocol( "SS_PLAYER_STATUS" , (string ParentKey) => {
			MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
			MultiPlayMng.instance.AddParam( ParentKey , "isSearch" , false );
			MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

			// サーバーに送信
			MultiPlayMng.instance.SendMsg();
			// リクエスト完了通知
			MultiPlayMng.instance.CompleteMsg( ParentKey );
		} );
	}

	/// <summary>
	/// Connect callback for a joining client: sends SS_PLAYER_ENTER with the chosen character. If
	/// no party 0 member sits at that order, the session ends with an error before anything is
	/// sent.
	/// </summary>
	private void ChildPlayer(){
		if( charaOrder == 0 ){
			charaOrder=1;
		}
		entityMember mem=dbMember.instance.GetMember( 0 , charaOrder );
		if( mem == null ){
			MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
			return;
		}

		MultiPlayMng.instance.CreateProtocol( "SS_PLAYER_ENTER" , (string ParentKey) => {
			MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
			MultiPlayMng.instance.AddParam( ParentKey , "CharacterNo" , mem.characterId );
			MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

			// サーバーに送信
			MultiPlayMng.instance.SendMsg();
			// リクエスト完了通知
			MultiPlayMng.instance.CompleteMsg( ParentKey );
		} );
	}

	/// <summary>
	/// Joins the base socket URL, the fixed /multibattle/ path and the URL-escaped room name, and
	/// keeps en for the host's create message.
	/// </summary>
	public void CreateUrl(string en){
		MultiPlayMng.instance.url=MultiPlayMng.instance.sSocketUrl+"/multibattle/"+WWW.EscapeURL(MultiPlayMng.instance.sRoomName);
		MultiPlayMng.instance.en=en;
	}
	/// <summary>
	/// The room name must be set before this runs, because CreateUrl reads it.
	/// </summary>
	public void Connect(string en, bool isHost){
		CreateUrl(en);

		euiMultiLobby multiLobby = nguiMng.instance.GetScene<euiMultiLobby>();
		// Clears the guest party: slots 1 to 4 of party 1 get partynum 0, and slots 5 to 8 are
		// renumbered to orders 1 to 4. localOrderReset ends with the same reset.
		for( int i=0 ; i<4 ; ++ i ){
			entityMember mem = dbMember.instance.GetMember( 1 , 1+i );
			if(mem != null){
				mem.partynum = 0;
			}

			mem = dbMember.instance.GetMember( 1 , 5+i );
			if(mem != null){
				mem.partyorder = 1+i;
			}
		}

		// Host and joiner differ only in the callback run on connect and in the lobby's ready
		// button colour.
		if( isHost ){
			MultiPlayMng.instance.Connect(OnRecvMsg,HostPlayer);
			if(multiLobby != null)multiLobby.SetReadyBtnColorHost();
		}else{
			MultiPlayMng.instance.Connect(OnRecvMsg,ChildPlayer);
			if(multiLobby != null)multiLobby.SetReadyBtnColorMember(true);
		}

		// Enters the lobby phase and clears mission, kick and sync flags left from an earlier
		// session.
		this.bSyncuser=true;
		this.bMissionOK=false;
		MultiPlayMng.instance.isMulti=true;

		MultiPlayMng.instance.bKick=false;
		MultiPlayMng.instance.bSyncOk=false;

		// Registers the reconnect and retry-failure handlers before starting the keepalive watch.
		MultiPlayMng.instance.SetReConnect(ReConnect);
		MultiPlayMng.instance.SetRetryErrorEnd(RetryErrorEnd);

		StartCoroutineLive();
	}
	private void RetryErrorEnd(){
		MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
	}
	/// <summary>
	/// Starts the reconnect loop only when none is running and the last reconnect has not just been
	/// confirmed.
	/// </summary>
	private void ReConnect() {
		if( !bReConnectOk && m_ReConnectCor == null ){
			m_ReConnectCor = ReConnectCoroutine();
			CoroutineMng.Start( m_ReConnectCor );
		}
	}
	private void StopReconectCor() {
		if( m_ReConnectCor != null ){
			CoroutineMng.Stop( m_ReConnectCor );
			m_ReConnectCor = null;
		}
	}
	/// <summary>
	/// Resends SS_PLAYER_ENTER with reConnect and LogOff every 5 seconds. It stops once
	/// RecvInitList sees this client's reconnect echo and sets bReConnectOk, or once multiplayer
	/// ends. It then clears its field and the flag, so a later drop can reconnect again.
	/// </summary>
	private IEnumerator ReConnectCoroutine(){
		string myCode;

		myCode=dbUser.instance.GetUserCode();
		while( !bReConnectOk ){
			MultiPlayMng.instance.CreateProtocol( "SS_PLAYER_ENTER" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "userCode" , myCode );
				MultiPlayMng.instance.AddParam( ParentKey , "reConnect" , true );
				MultiPlayMng.instance.AddParam( ParentKey , "LogOff" , true );
				MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

				// サーバーに送信
				MultiPlayMng.instance.SendMsg(true);
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );
			yield return new WaitForSeconds(5.0f);

			if( !MultiPlayMng.instance.isMulti ){
				break;
			}
		}

		m_ReConnectCor=null;
		bReConnectOk=false;
	}

	/// <summary>
	/// Handles every incoming batch; each key other than m holds one message whose pid names its
	/// protocol. A known error code ends the session and returns, which skips the rest of the batch
	/// and the SubPartyMng forward. Otherwise the key is marked complete, CheckSendMode filters by
	/// the send field and this user code, and the pid picks the handler.
	/// </summary>
	private void OnRecvMsg(IDictionary data){
		string myuserCode = dbUser.instance.GetUserCode();
		foreach( string pid in data.Keys ){
			if(!data.Contains(pid) || pid=="m")continue;

			IDictionary res = (IDictionary)data[pid];

			if(res == null)continue;

			string p_id = dbUtil.GetString( res , "pid" , null );

			string error_key = dbUtil.GetString( res , "errorCode" , null );
			// Unknown error codes fall through, and the message is handled as usual.
			if(error_key != null){
				switch(error_key){
				// Besides the error, already-left sets the force-end and kick flags, and those
				// stop later room syncs.
				case "errors.service.enter.already.leave":	MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
															SubPartyMng.instance.m_isForceEndMulti=true;
															MultiPlayMng.instance.bKick=true;
															return;
				case "errors.service.enter.notstatus":		MultiErrorEnd(eMULTI_LEAVE_ERROR.NOT_STATUS);
															return;
				case "errors.service.enter.fullroom":		MultiErrorEnd(eMULTI_LEAVE_ERROR.FULL);
															return;
				case "errors.no.room":						MultiErrorEnd(eMULTI_LEAVE_ERROR.MEMBER_LOBBY);
															return;
				default:
					break;
				}
			}
			// Completion is keyed by the batch key, not by the pid inside the message.
			MultiPlayMng.instance.CompleteMsg(pid);

			if(MultiPlayMng.instance.CheckSendMode(dbUtil.GetInt(res,"send",0),myuserCode)){
				switch( p_id ){
					case "CH_PLAYER_LIST_GET":
											RecvPlayerListGet(res);
											break;
					case "CH_PLAYER_FOOD_GET":
											RecvPlayerFoodGet(res);
											break;
					case "HC_PLAYER_LIST_PUSH":
											RecvPlayerListPush(res);
											break;
					case "HC_MULTI_START" :	RecvMultiStart(res);
											break;
					case "HC_MULTI_BEGINENCOUNTER" :	RecvMultiBeginencounter(res);
											break;
					case "HC_MULTI_ENDENCOUNTER" :	RecvMultiEndencounter(res);
											break;
					case "HC_MULTI_GOAL" :	RecvMultiGoal(res);
											break;
					case "HC_MULTI_GETINCENTIVE" :	RecvMultiGetIncentive(res);
											break;
					case "HC_MULTI_HOST_DOWN_NEXT" :	RecvHostDownNext(res);
											break;
					case "HC_MULTI_TOKEN":	RecvToken(res);
											break;
					case "HC_SYNC_RESPON_NONE_KICK" :	RecvSyncResponNoneKick(res);
											break;
					case "HC_MULTI_KICK" :	RecvMultiKick(res);
											break;
					case "CH_MULTI_BEGIN_REQUEST" :	RecvMultiBeginRequest(res);
											break;
					case "CS_PLAYER_LOG_REQ"	:	RecvLogReq( res );
											break;
					case "HC_PLAYER_LOG_PUSH"	:	RecvLogPush( res );
											break;
					case "CH_PLAYER_LOG_END"	:	RecvLogEnd( res );
											break;
					case "CS_PLAYER_WEPPON_UPDATE" :	RecvAvatarEquip( res );
											break;
					case "CS_PLAYER_WEPPON_LOADOK" :	RecvAvatarEquip_LoadOk( res );
											break;
					case "CS_MISSION_START" :	RecvMissionStart( res );
											break;
					case "HC_MULTI_START_OK" :	RecvMissionStart_OK( res );
											break;
					case "HC_MULTI_START_OK_REQUEST" :	RecvMissionStart_OK_Request( res );
											break;
					case "CS_BATTLE_DEFAULTACTSYNC"	:	RecvDefActSync( res );
											break;
					case "CS_BATTLE_DEFAULTACTSTART"	:	RecvActStart( res );
											break;
					case "CC_PLAYER_STAMP"	:	RecvStamp( res );
											break;
					case "CC_PLAYER_TREASUREBOX" :	RecvTreasureBox( res );
											break;
					case "CC_PLAYER_TREASURE_OPENFLAG" : RecvTreasureOpenFlag( res );
											break;
					case "CC_PLAYER_STANDBY" : RecvStandby( res );
											break;
					case "CC_PLAYER_SUSPEND_RESUME" : RecvSuspendResume( res );
											break;
					case "CC_PLAYER_CHANGE_OFF" : RecvChangeOff( res );
											break;
					case "CC_PLAYER_RE_ENTER":	RecvReEnter( res );
											break;
					// Echoes of player create, enter and NPC enter all go to RecvInitList, which
					// separates them by reConnect and userCode.
					case "CC_PLAYER_ENTER_NPC" : RecvInitList( res );
											break;
					case "SS_PLAYER_ENTER"	:	RecvInitList( res );
											break;
					case "SS_PLAYER_CREATE"	:	RecvInitList( res );
											break;
					case "SS_PLAYER_LEAVE"	:	RecvLeave( res );
											break;
					case "SS_PLAYER_LIVE"	:	RecvLive( res );
											break;
					case "HC_FORCE_END_MULTI":	RecvForceEndMulti( res );
											break;
				}
			}
		}

		// The whole batch is also passed on to the battle connection after all handlers have run.
		SubPartyMng.instance.connect.cbMultiReceive(data);
	}

	#region Communications
	/// <summary>
	/// Host side of a join; the joiner's CH_PLAYER_LIST_GET carries its profile. A room with
	/// PARTY_MEMBER_MAX or more entries kicks the joiner. Otherwise the profile is stored as a new
	/// player and the whole list is broadcast in HC_PLAYER_LIST_PUSH. bListPush rises on every path
	/// except the null-host return and the kick.
	/// </summary>
	private void RecvPlayerListGet(IDictionary res) {
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}

		if( hostPlayer.userCode == dbUser.instance.GetUserCode() ){
			IDictionary friend=(IDictionary)res["friend"];
			Dictionary<PlayListKey,PlayerInfo> info=MultiPlayMng.instance.GetPlayerList();
			if( GAMEDEFINE.PARTY_MEMBER_MAX <= info.Count ){
				// キックしなきゃ
				MultiPlayMng.instance.CreateProtocol( "HC_MULTI_KICK" , (string ParentKey) => {
					MultiPlayMng.instance.AddParam( ParentKey , "targetUserCode" , dbUtil.GetString( friend , "userId" , null ) );
					MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

					// サーバーに送信
					MultiPlayMng.instance.SendMsg();
					// リクエスト完了通知
					MultiPlayMng.instance.CompleteMsg( ParentKey );
				} );
				return;
			}else{
				// Copies the profile field by field. Equipment and dressup copy only as many
				// entries as both the incoming list and the fixed arrays hold, so 3 incoming
				// dressup strings in a 5-slot array fill slots 0 to 2.
				Earth.Json.Friend data = new Earth.Json.Friend ();
				data.userId       = dbUtil.GetString( friend , "userId" , null );
				data.characterId  = dbUtil.GetLong( friend , "characterId" , 0 );
				data.name         = dbUtil.GetString( friend , "name" , null );
				data.level        = dbUtil.GetInt( friend , "level" , 0 );
				data.sex          = dbUtil.GetInt( friend , "sex" , 0 );
				data.hair         = dbUtil.GetInt( friend , "hair" , 0 );
				data.hairColorType= dbUtil.GetInt( friend , "hairColorType" , 0 );
				data.face         = dbUtil.GetInt( friend , "face" , 0 );
				data.skinColorType= dbUtil.GetInt( friend , "skinColorType" , 0 );
				data.decalColorType= dbUtil.GetInt( friend , "decalColorType" , 0 );
				data.job          = dbUtil.GetInt( friend , "job" , 0 );
				data.friendReq    = dbUtil.GetBool( friend , "friendReq" , false );
				IList eqlist=(IList)friend["equipment"];
				for(int i=0;i<eqlist.Count && i<data.equipment.Length;i++){
					IDictionary eq=(IDictionary)eqlist[i];
					data.equipment[i].id    = dbUtil.GetString( eq , "id" , null );
					data.equipment[i].level = dbUtil.GetInt( eq , "level" , 0 );
					IList slist=(IList)eq["skillOrbExp"];
					if( slist != null ){
						foreach( object c in slist ){
							// Convert.ToInt32 turns any numeric element of the list into an int.
							data.equipment[i].skillOrbExp.Add( Convert.ToInt32(c) );
						}
					}
					IList slist2=(IList)eq["skillOrbItemId"];
					if( slist2 != null ){
						foreach( string c in slist2 ){
							data.equipment[i].skillOrbItemId.Add( c );
						}
					}
					slist=(IList)eq["skillOrbId"];
					if( slist != null ){
						foreach( long c in slist ){
							data.equipment[i].skillOrbId.Add( c );
						}
					}
				}
				IList dres=(IList)friend["dressup"];
				for(int i=0;i<dres.Count && i<data.dressup.Length;i++){
					data.dressup[ i ] = (string)dres[i];
				}

				bool FirstEnter = dbUtil.GetBool( res , "FirstEnter" , false );
				string uCode    = dbUtil.GetString( res , "userCode" , null );
				bool npc        = dbUtil.GetBool( res , "npc" , false );

				MultiPlayMng.instance.AddPlayer( uCode , data.characterId );
				PlayerInfo player=MultiPlayMng.instance.GetPlayer(uCode , data.characterId );
				player.friend=data;
				// An NPC entry is recorded but kept disabled, so readiness counts that skip
				// disabled players skip it too.
				if( npc ){
					player.enable=false;
					player.npc=true;
				}

				// リクエスト送信遅延実行
				MultiPlayMng.instance.CreateProtocol( "HC_PLAYER_LIST_PUSH" , (string ParentKey) => {
					Dictionary<PlayListKey,PlayerInfo> list=MultiPlayMng.instance.GetPlayerList();
					if( list != null ){
						List<PlayerInfo> atopList=new List<PlayerInfo>(list.Values);
						MultiPlayMng.instance.AddParam( ParentKey , "playerList" , (object)atopList );
						MultiPlayMng.instance.AddParam( ParentKey , "FirstEnter" , FirstEnter );
						MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

						// サーバーに送信
						MultiPlayMng.instance.SendMsg();
						// リクエスト完了通知
						MultiPlayMng.instance.CompleteMsg( ParentKey );
					}
				} );

				// When the entry just added is the host's own, the room is opened for searching.
				if( uCode == dbUser.instance.GetUserCode() ){
					SetRoomStatus(true);
				}
			}
		}
		this.bListPush++;
	}
	/// <summary>
	/// Stores the sender's food and baggage, keeping its old items when the incoming list is empty.
	/// It then raises bItemFoodSet for SetAvatar and refreshes the food resetting scene. If the
	/// sender asked for syncOrder during the lobby and this client is host, the room is re-synced
	/// when the set of foods has changed.
	/// </summary>
	private void RecvPlayerFoodGet(IDictionary res) {
		string uCode = dbUtil.GetString( res , "userCode" , null );
		string food  = dbUtil.GetString( res , "food" , null );
		IList items  = (IList)res["items"];


		Dictionary<PlayListKey,PlayerInfo> info=MultiPlayMng.instance.GetPlayerList();
		foreach( KeyValuePair<PlayListKey,PlayerInfo> i in info ){
			if( i.Value.userCode == uCode ){
				i.Value.food=food;
				if( 0 < items.Count ){
					i.Value.items.Clear();
				}
				foreach( IDictionary items_data in items ){
					i.Value.items.Add( new Item( dbUtil.GetString( items_data , "id" , string.Empty ) , dbUtil.GetInt( items_data , "num" , 0 ) ) );
				}
				break;
			}
		}
		this.bItemFoodSet=true;
		euiMultiFoodResetting multifoodresetting = nguiMng.instance.GetScene<euiMultiFoodResetting>();
		if(multifoodresetting){
			multifoodresetting.UpdateFood(); 
		}

		bool syncOrder  = dbUtil.GetBool( res , "syncOrder" , false );
		if( syncOrder && bSyncuser ){
			PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
			if( hostPlayer != null && hostPlayer.userCode == dbUser.instance.GetUserCode() ){
				if(chkSyncUser()){
					syncuser();
				}
			}
		}
	}
	/// <summary>
	/// Reports whether the foods of the listed players differ from backupFood; if so, the new list
	/// becomes the backup. The check uses count and membership, so order does not matter: with a
	/// backup of [A,B], the list [B,A] gives false, while [A,C] or a three-entry list gives true. A
	/// null player list gives false.
	/// </summary>
	private bool chkSyncUser(){
		bool isUpdate=false;

		List<string> tmpList=new List<string>();
		Dictionary<PlayListKey,PlayerInfo> info=MultiPlayMng.instance.GetPlayerList();
		if( info == null ){
			return isUpdate;
		}
		foreach( KeyValuePair<PlayListKey,PlayerInfo> i in info ){
			tmpList.Add(i.Value.food);
		}
		if(backupFood.Count==tmpList.Count){
			foreach( string tmp in tmpList ){
				if(!backupFood.Contains(tmp)){
					isUpdate=true;
					break;
				}
			}
		}else{
			isUpdate=true;
		}

		if(isUpdate){
			backupFood.Clear();
			backupFood=tmpList;
		}
		return isUpdate;
	}
	/// <summary>
	/// Joiner side of the list broadcast; each entry's index selects slot index+1 of party 1. For
	/// this client's own entry, its own member record moves into party 1 at order index+1, and the
	/// record in that slot moves to order index+5. Other entries overwrite the slot from their
	/// stored profile, and unknown entries are first created as PlayerInfo from the entry's flags
	/// and profile. bListPush drops by one even when the playerList key is missing.
	/// </summary>
	private void RecvPlayerListPush(IDictionary res) {
		if(res.Contains("playerList")){
			Dictionary<PlayListKey,PlayerInfo> info=MultiPlayMng.instance.GetPlayerList();
			IList list = (IList)res["playerList"];
			if( list == null ){
				MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
				return;
			}
			// Other players' cached data is cleared before the slots are rebuilt from the list.
			dbUser.instance.ClearOthersData();
			foreach( IDictionary data in list ){
				string uCode      = dbUtil.GetString( data , "userCode" , null );
				int index         = dbUtil.GetInt( data , "index" , 0 );
				long characterId  = dbUtil.GetLong( data , "characterId" , 0 );

				// パーティーリストと照合して追加
				entityMember pmem=dbMember.instance.GetMember( 1 , index+1 );
				if( pmem != null ){
					PlayerInfo player=null;
					bool bPlayer=false;
					if( info != null && info.ContainsKey(new PlayListKey(uCode,characterId)) ){
						bPlayer=true;
					}
					if( bPlayer ){
						player=MultiPlayMng.instance.GetPlayer(uCode ,characterId);
						if( uCode == dbUser.instance.GetUserCode() ){
							entityMember mem=dbMember.instance.GetMember( uCode , characterId );
							if( mem != null ){
								// Example: the own entry at index 2, with the slot record and the
								// own record out of step, gives the own record partynum 1 and
								// order 3, and the slot record order 7. Matching records are left
								// as they are.
								if( pmem.partynum != mem.partynum || pmem.partyorder != mem.partyorder ) {
									mem.partynum   = 1;
									mem.partyorder = index+1;
									pmem.partynum = 1;
									pmem.partyorder = index+5;
								}
							}
						}else{
							Scene.instance.SubResumeFriendToMemberNoSession( pmem , player.friend , false );
						}
					}else{
						bool bHost    = dbUtil.GetBool( data , "host" , false );
						bool bEnable  = dbUtil.GetBool( data , "enable" , false );
						bool bMy      = (( dbUser.instance.GetUserCode() == uCode )? true:false);
						bool standby  = dbUtil.GetBool( data , "standby" , false );
						bool npc      = dbUtil.GetBool( data , "npc" , false );

						// 新規登録
						player=new PlayerInfo( uCode , bHost , bEnable , bMy , index , characterId );
						player.standby=standby;
						player.npc=npc;
						MultiPlayMng.instance.AddPlayer( player );

						IList frd=(IList)data["friend"];
						// Each friend element overwrites the same profile, so a list of several
						// ends up with the last one.
						foreach( IDictionary friend in frd ){
							player.friend.userId        = dbUtil.GetString( friend , "userId" , null );
							player.friend.characterId   = dbUtil.GetLong( friend , "characterId" , 0 );
							player.friend.name          = dbUtil.GetString( friend , "name" , null );
							player.friend.level         = dbUtil.GetInt( friend , "level" , 0 );
							player.friend.sex           = dbUtil.GetInt( friend , "sex" , 0 );
							player.friend.hair          = dbUtil.GetInt( friend , "hair" , 0 );
							player.friend.hairColorType = dbUtil.GetInt( friend , "hairColorType" , 0 );
							player.friend.face          = dbUtil.GetInt( friend , "face" , 0 );
							player.friend.skinColorType = dbUtil.GetInt( friend , "skinColorType" , 0 );
							player.friend.decalColorType = dbUtil.GetInt( friend , "decalColorType" , 0 );
							player.friend.job           = dbUtil.GetInt( friend , "job" , 0 );
							player.friend.friendReq     = dbUtil.GetBool( friend , "friendReq" , false );
							IList eqlist=(IList)friend["equipment"];
							for(int i=0;i<eqlist.Count && i<player.friend.equipment.Length;i++){
								IDictionary eq=(IDictionary)eqlist[i];
								player.friend.equipment[i].id    = dbUtil.GetString( eq , "id" , null );
								player.friend.equipment[i].level = dbUtil.GetInt( eq , "level" , 0 );
								IList slist=(IList)eq["skillOrbExp"];
								if( slist != null ){
									foreach( object c in slist ){
										player.friend.equipment[i].skillOrbExp.Add( Convert.ToInt32(c) );
									}
								}
								IList slist2=(IList)eq["skillOrbItemId"];
								if( slist2 != null ){
									foreach( string c in slist2 ){
										player.friend.equipment[i].skillOrbItemId.Add( c );
									}
								}
								slist=(IList)eq["skillOrbId"];
								if( slist != null ){
									foreach( long c in slist ){
										player.friend.equipment[i].skillOrbId.Add( c );
									}
								}
							}
							IList dres=(IList)friend["dressup"];
							for(int i=0;i<dres.Count && i<player.friend.dressup.Length;i++){
								player.friend.dressup[ i ] = (string)dres[i];
							}
							if( uCode == dbUser.instance.GetUserCode() ){
								entityMember mem=dbMember.instance.GetMember( uCode , characterId );
								if( mem != null ){
									if( pmem.partynum != mem.partynum || pmem.partyorder != mem.partyorder ) {
										mem.partynum   = 1;
										mem.partyorder = index+1;
										pmem.partynum = 1;
										pmem.partyorder = index+5;
									}
								}
							}else{
								Scene.instance.SubResumeFriendToMemberNoSession( pmem , player.friend , false );
							}
						}
					}
				}
			}

			euiMultiLobby multiLobby = nguiMng.instance.GetScene<euiMultiLobby>();
			if( multiLobby != null ){
				// Joins lobby positions 0 to list.Count-1 in order, then refreshes the lobby's
				// active state.
				for( int i=0 ; i<list.Count ; ++i ){
					multiLobby.JoinLobby(i);
				}
				multiLobby.UpdeteSetActive();
			}

			bool FirstEnter = dbUtil.GetBool( res , "FirstEnter" , false );
			// FirstEnter false makes syncOrder true, so the host is asked to re-sync the room
			// after this baggage arrives.
			SendBaggageUpdate( !FirstEnter );
		}
		this.bListPush--;
	}
	/// <summary>
	/// Hands the start response to the session data and sets the battle UI's host flag to whether
	/// this client is host.
	/// </summary>
	private void RecvMultiStart( IDictionary res ){
		string respons=dbUtil.GetString( res , "respons" , string.Empty );
		svProgressMng.instance.sessionData.cb_ExplorationMultiStartChild( respons );

		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}
		Earth.BattleUI.Switch.SetHostPlayerFlag( eGPS.USE , ( hostPlayer.userCode == dbUser.instance.GetUserCode() ) );
	}

	/// <summary>
	/// An empty userCode addresses every client; otherwise only the named client starts the
	/// encounter.
	/// </summary>
	private void RecvMultiBeginencounter( IDictionary res ){
		string userCode=dbUtil.GetString( res , "userCode" , string.Empty );
		if( userCode != string.Empty && userCode != dbUser.instance.GetUserCode() ){
			return;
		}
		svProgressMng.instance.sessionData.ExplorationDungeonBeginencounter__();
	}
	
	/// <summary>
	/// The host answers a member's begin-encounter request only after its own begin-encounter send
	/// has finished. The reply names the requester, so RecvMultiBeginencounter acts only on that
	/// client.
	/// </summary>
	private void RecvMultiBeginRequest( IDictionary res ){
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}
		if( hostPlayer.userCode != dbUser.instance.GetUserCode() ){
			// ホスト以外の場合は送信しない
			return;
		}

		bool bReq=false;
		string userCode=dbUtil.GetString( res , "userCode" , string.Empty );
		// 戦闘情報送信完了チェック
		if( svProgressMng.instance.sessionData.isFinishExplorationDungeonBeginencounter ){
			bReq=true;
		}
		if( bReq ){
			MultiPlayMng.instance.CreateProtocol( "HC_MULTI_BEGINENCOUNTER" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "userCode" , userCode );
				// サーバーに送信
				MultiPlayMng.instance.SendMsg();
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );
		}
	}

	/// <summary>
	/// On the host, every enabled player that has not reported its action end is kicked. Other
	/// clients look up their own record, and nothing follows.
	/// </summary>
	private void RecvSyncResponNoneKick(IDictionary res){
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}
		string myuserCode = dbUser.instance.GetUserCode();
		if( hostPlayer.userCode == myuserCode ){
			Dictionary<PlayListKey,PlayerInfo> playerlist=MultiPlayMng.instance.GetPlayerList();
			foreach( KeyValuePair<PlayListKey,PlayerInfo> info in playerlist ){
				if( info.Value.enable && !info.Value.isActEnd ){
					MultiPlayMng.instance.CreateProtocol( "HC_MULTI_KICK" , (string ParentKey) => {
						MultiPlayMng.instance.AddParam( ParentKey , "targetUserCode" , info.Value.userCode );
						MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

						// サーバーに送信
						MultiPlayMng.instance.SendMsg();
						// リクエスト完了通知
						MultiPlayMng.instance.CompleteMsg( ParentKey );
					} );	
				}
			}
		}else{
			PlayerInfo info=MultiPlayMng.instance.GetPlayer( myuserCode );
			if( info.isActEnd ){
				// 行動終了報告済み
			}
		}
	}

	/// <summary>
	/// A kick aimed at this client ends the session with HOST_INTERRUPTION in the lobby; during a
	/// mission it only sets the force-end and kick flags. For any other target, the host forwards
	/// SS_PLAYER_KICK to the server.
	/// </summary>
	private void RecvMultiKick(IDictionary res){
		string targetUserCode=dbUtil.GetString( res , "targetUserCode" , string.Empty );
		string myuserCode = dbUser.instance.GetUserCode();
		if( myuserCode == targetUserCode ){
			if(bSyncuser){
				MultiErrorEnd(eMULTI_LEAVE_ERROR.HOST_INTERRUPTION);
			}
			else{
				SubPartyMng.instance.m_isForceEndMulti=true;
				MultiPlayMng.instance.bKick=true;
			}
			return;
		}
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}

		if( hostPlayer.userCode == myuserCode ){
			MultiPlayMng.instance.CreateProtocol( "SS_PLAYER_KICK" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
				MultiPlayMng.instance.AddParam( ParentKey , "targetUserCode" , targetUserCode );
				MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

				// サーバーに送信
				MultiPlayMng.instance.SendMsg();
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );
		}
	}

	/// <summary>
	/// Only the named client builds the encounter item and hands it to the session data.
	/// </summary>
	private void RecvMultiEndencounter( IDictionary res ){
		string userCode=dbUtil.GetString( res , "userCode" , string.Empty );
		if( userCode != dbUser.instance.GetUserCode() ){
			return;
		}

		IDictionary item=(IDictionary)res["item"];
		commMissionItem itemData;
		itemData=new commMissionItem();
		itemData.encounterNo  = dbUtil.GetInt( item , "encounterNo" , 0 );
		itemData.itemId  = dbUtil.GetString( item , "itemId" , string.Empty );
		itemData.itemCnt = dbUtil.GetInt( item , "itemCnt" , 0 );
		itemData.rare    = dbUtil.GetInt( item , "rare" , 0 );
		itemData.missionTargetId    = dbUtil.GetString( item , "missionTargetId" , string.Empty );
		svProgressMng.instance.sessionData.cb_DungeonMultiEndEncounter(itemData);
	}
	/// <summary>
	/// Keeps the whole goal message; the incentive message that follows reads its reward lists from
	/// it.
	/// </summary>
	private void RecvMultiGoal( IDictionary res ){
		tmpGoalRes = res;
		svProgressMng.instance.sessionData.ExplorationMultiFinishGoal();
	}
	/// <summary>
	/// Every client sets bChangeOff before the user check, which stops the keepalive watch and
	/// later leave handling. The named client then builds two reward sets from keys in the stored
	/// goal message, one for itself and one for everyone else. Lucky items come from this message,
	/// and both sets go to the session data before the finish call.
	/// </summary>
	private void RecvMultiGetIncentive( IDictionary res ){
		bChangeOff=true;
		string userCode=dbUtil.GetString( res , "userCode" , string.Empty );
		if( userCode != dbUser.instance.GetUserCode() ){
			return;
		}

		List<commMissionItem> RewardItems     = new List<commMissionItem> ();
		List<commMissionItem> DropItems       = new List<commMissionItem> ();
		List<commMissionItem> TagItemCompItem = new List<commMissionItem> ();
		List<commMissionItem> TagItems        = new List<commMissionItem> ();
		List<commMissionItem> BounusItems     = new List<commMissionItem> ();
		List<commMissionItem> oRewardItems     = new List<commMissionItem> ();
		List<commMissionItem> oDropItems       = new List<commMissionItem> ();
		List<commMissionItem> oTagItemCompItem = new List<commMissionItem> ();
		List<commMissionItem> oTagItems        = new List<commMissionItem> ();
		List<commMissionItem> oBounusItems     = new List<commMissionItem> ();
		List<commMissionItem> luckyList        = new List<commMissionItem> ();

		// First-contact users are appended to the list, and itemCnt sets the first-contact bonus
		// count.
		if( res.Contains( "firstContactUser" ) ){
			IList users=res["firstContactUser"] as IList;
			for( int i=0 ; i<users.Count ; ++i ){
				m_FirstContactUser.Add( (string)users[i] );
			}
		}
		if( res.Contains( "itemCnt" ) ){
			firstContactBonus=dbUtil.GetInt( res , "itemCnt" , 0 );
		}
		// Each lucky item takes the first unique-item entry with a matching itemId. That entry is
		// then removed, so a second lucky item with the same id takes the next one.
		IList luckyids = res["luckyids"] as IList;
		if( res.Contains( "luckyList" ) ){
			IList tmpluckyList = res["luckyList"] as IList;
			if( tmpluckyList != null ){
				foreach( IDictionary luckydata in tmpluckyList ){
					commMissionItem itemData;
					itemData=new commMissionItem();
					itemData.itemId  = dbUtil.GetString( luckydata , "itemId1" , string.Empty );
					itemData.itemCnt = dbUtil.GetInt( luckydata , "itemNum1" , 0 );
					itemData.rare    = dbUtil.GetInt( luckydata , "rare" , 0 );
					itemData.treasureBox	= dbUtil.GetString( luckydata , "treasureBox" , string.Empty );
					if(luckyids != null){
						foreach( IDictionary ids_data in luckyids ){
							string id=dbUtil.GetString( ids_data , "itemId" , string.Empty );
							if( itemData.itemId == id ){
								itemData.ids=new List<commUniqueItem>();
					        	itemData.ids.Add( SessionUtil.JsonToUniqueItem( ids_data ) );
								luckyids.Remove( ids_data );
								break;
							}
						}
					}
					luckyList.Add( itemData );
				}
			}
		}

		IList ids=res["ids"] as IList;
		string myuserCode = dbUser.instance.GetUserCode();

		Dictionary<PlayListKey,PlayerInfo> info=MultiPlayMng.instance.GetPlayerList();
		foreach( KeyValuePair<PlayListKey,PlayerInfo> i in info ){
			string uCode=i.Value.userCode;
			long charaId=i.Value.characterId;

			// Per-player keys join a prefix, the user code and the character id. User abc with
			// character 12 reads rewardabc12, dropabc12, AllCompabc12, TagItemabc12 and
			// leaderBounusabc12.
			IList rest = tmpGoalRes[ "reward"+uCode+charaId ] as IList;
			if( rest != null ){
				foreach( IDictionary sublist in rest ){
					commMissionItem itemData;
					itemData=new commMissionItem();
					itemData.encounterNo  = dbUtil.GetInt( sublist , "encounterNo" , 0 );
					itemData.itemId  = dbUtil.GetString( sublist , "itemId" , string.Empty );
					itemData.itemCnt = dbUtil.GetInt( sublist , "itemCnt" , 0 );
					itemData.rare    = dbUtil.GetInt( sublist , "rare" , 0 );
					itemData.missionTargetId    = dbUtil.GetString( sublist , "missionTargetId" , string.Empty );
					itemData.userCode=uCode;
					// Reward items take unique ids only for this client's own entries; each match
					// is removed from ids so it is used once.
					if(myuserCode == uCode && ids != null){
						foreach( IDictionary ids_data in ids ){
							string id=dbUtil.GetString( ids_data , "itemId" , string.Empty );
							if( itemData.itemId == id ){
								itemData.ids=new List<commUniqueItem>();
					        	itemData.ids.Add( SessionUtil.JsonToUniqueItem( ids_data ) );
								ids.Remove( ids_data );
								break;
							}
						}
					}
					if(myuserCode == uCode){
						RewardItems.Add( itemData );
					}else{
						oRewardItems.Add( itemData );
					}
				}
			}

			rest = tmpGoalRes[ "drop"+uCode+charaId ] as IList;
			if( rest != null ){
				foreach( IDictionary sublist in rest ){
					commMissionItem itemData;
					itemData=new commMissionItem();
					itemData.encounterNo  = dbUtil.GetInt( sublist , "encounterNo" , 0 );
					itemData.itemId  = dbUtil.GetString( sublist , "itemId" , string.Empty );
					itemData.itemCnt = dbUtil.GetInt( sublist , "itemCnt" , 0 );
					itemData.rare    = dbUtil.GetInt( sublist , "rare" , 0 );
					itemData.missionTargetId    = dbUtil.GetString( sublist , "missionTargetId" , string.Empty );
					itemData.userCode=uCode;
					// Drop items take unique ids for every player, so players earlier in the list
					// can take matching entries first.
					if(ids != null){
						foreach( IDictionary ids_data in ids ){
							string id=dbUtil.GetString( ids_data , "itemId" , string.Empty );
							if( itemData.itemId == id ){
								itemData.ids=new List<commUniqueItem>();
					        	itemData.ids.Add( SessionUtil.JsonToUniqueItem( ids_data ) );
								ids.Remove( ids_data );
								break;
							}
						}
					}
					if(myuserCode == uCode){
						DropItems.Add( itemData );
					}else{
						oDropItems.Add( itemData );
					}
				}
			}

			rest = tmpGoalRes[ "AllComp"+uCode+charaId ] as IList;
			if( rest != null ){
				foreach( IDictionary sublist in rest ){
					commMissionItem itemData;
					itemData=new commMissionItem();
					itemData.encounterNo  = dbUtil.GetInt( sublist , "encounterNo" , 0 );
					itemData.itemId  = dbUtil.GetString( sublist , "itemId" , string.Empty );
					itemData.itemCnt = dbUtil.GetInt( sublist , "itemCnt" , 0 );
					itemData.rare    = dbUtil.GetInt( sublist , "rare" , 0 );
					itemData.missionTargetId    = dbUtil.GetString( sublist , "missionTargetId" , string.Empty );
					itemData.userCode=uCode;
					// Target completion items likewise take ids for any player.
					if(ids != null){
						foreach( IDictionary ids_data in ids ){
							string id=dbUtil.GetString( ids_data , "itemId" , string.Empty );
							if( itemData.itemId == id ){
								itemData.ids=new List<commUniqueItem>();
					        	itemData.ids.Add( SessionUtil.JsonToUniqueItem( ids_data ) );
								ids.Remove( ids_data );
								break;
							}
						}
					}
					if(myuserCode == uCode){
						TagItemCompItem.Add( itemData );
					}else{
						oTagItemCompItem.Add( itemData );
					}
				}
			}

			rest = tmpGoalRes[ "TagItem"+uCode+charaId ] as IList;
			if( rest != null ){
				foreach( IDictionary sublist in rest ){
					commMissionItem itemData;
					itemData=new commMissionItem();
					itemData.encounterNo  = dbUtil.GetInt( sublist , "encounterNo" , 0 );
					itemData.itemId  = dbUtil.GetString( sublist , "itemId" , string.Empty );
					itemData.itemCnt = dbUtil.GetInt( sublist , "itemCnt" , 0 );
					itemData.rare    = dbUtil.GetInt( sublist , "rare" , 0 );
					itemData.missionTargetId    = dbUtil.GetString( sublist , "missionTargetId" , string.Empty );
					itemData.userCode=uCode;
					// Target items take ids only for this client.
					if(myuserCode == uCode){
						if(ids != null){
							foreach( IDictionary ids_data in ids ){
								string id=dbUtil.GetString( ids_data , "itemId" , string.Empty );
								if( itemData.itemId == id ){
									itemData.ids=new List<commUniqueItem>();
						        	itemData.ids.Add( SessionUtil.JsonToUniqueItem( ids_data ) );
									ids.Remove( ids_data );
									break;
								}
							}
						}
						TagItems.Add( itemData );
					}else{
						oTagItems.Add( itemData );
					}
				}
			}

			rest = tmpGoalRes[ "leaderBounus"+uCode+charaId ] as IList;
			if( rest != null ){
				foreach( IDictionary sublist in rest ){
					commMissionItem itemData;
					itemData=new commMissionItem();
					itemData.encounterNo  = dbUtil.GetInt( sublist , "encounterNo" , 0 );
					itemData.itemId  = dbUtil.GetString( sublist , "itemId" , string.Empty );
					itemData.itemCnt = dbUtil.GetInt( sublist , "itemCnt" , 0 );
					itemData.rare    = dbUtil.GetInt( sublist , "rare" , 0 );
					itemData.missionTargetId    = dbUtil.GetString( sublist , "missionTargetId" , string.Empty );
					itemData.userCode=uCode;
					if(myuserCode == uCode && ids != null){
						foreach( IDictionary ids_data in ids ){
							string id=dbUtil.GetString( ids_data , "itemId" , string.Empty );
							if( itemData.itemId == id ){
								itemData.ids=new List<commUniqueItem>();
					        	itemData.ids.Add( SessionUtil.JsonToUniqueItem( ids_data ) );
								ids.Remove( ids_data );
								break;
							}
						}
					}
					if(myuserCode == uCode){
						BounusItems.Add( itemData );
					}else{
						oBounusItems.Add( itemData );
					}
				}
			}
		}

		// Only the own reward set carries the lucky list.
		commMissionReward data=new commMissionReward();
		data.rewardItems				= RewardItems;
		data.dropItems					= DropItems;
		data.missionTargetAllCompletedItem		= TagItemCompItem;
		data.missionTargetItems			= TagItems;
		data.leaderBounus				= BounusItems;
		data.luckyBounus				= luckyList;

		commMissionReward odata=new commMissionReward();
		odata.rewardItems				= oRewardItems;
		odata.dropItems					= oDropItems;
		odata.missionTargetAllCompletedItem		= oTagItemCompItem;
		odata.missionTargetItems			= oTagItems;
		odata.leaderBounus				= oBounusItems;

		svProgressMng.instance.sessionData.ExplorationDungeonGoal__(data, odata);
		svProgressMng.instance.sessionData.ExplorationMultiFinishGetIncentive();
	}

	/// <summary>
	/// Moves everyone from the lobby into the mission. It closes the lobby and dialog scenes,
	/// refreshes the party 1 face images, switches the UI mode and opens the battle window.
	/// Dungeon, mission index and label are read with fixed defaults. Sync and log state are reset,
	/// the baggage food is cleared and SetupMissionCoroutine starts. The host then announces
	/// HC_MULTI_START_OK, whose arrival sets bMissionOK.
	/// </summary>
	private void RecvMissionStart( IDictionary res ){
		Earth.DungeonUI.End.Scene();
		nguiMng.instance.EndScene<euiDialogLabel>();

		// 探索遷移前にフロアステータスシーンの後始末をしておく。
		nguiMng.instance.EndScene<euiMultiLobby>();
		nguiMng.instance.EndScene<euiMultiReady>();

		for( int i=1 ; i<=GAMEDEFINE.PARTY_MEMBER_MAX ; ++i ){
			entityMember mem=dbMember.instance.GetMember( 1 , i );
			if( mem != null ){
				mem.UnloadFaceImage();
				mem.UpdateFaceImage();
			}
		}

		// 探索画面に移行
		Earth.UI.SceneMode=eUISceneMode.Mission;
		EarthViewSwitch.instance.isMissionTypeField=false;

		euiBattleWindow battleWindow=nguiMng.instance.AddMissingScene<euiBattleWindow>();
		if( battleWindow != null ){
			battleWindow.Load();
		}

		nguiMng.instance.missionLabelID = dbUtil.GetString( res , "DungeonLabelId" , "SYS_OBJINFO_GO" );
		nguiMng.instance.missionEntity  = dbDungeon.instance.Get( dbUtil.GetString( res , "DungeonId" , "obj_Cave01_Center_048" ) , dbUtil.GetInt( res , "MissionIdx" , 1 ) );
		// missionEntity is read right after the lookup, so the dungeon id and mission index must
		// name an existing entry.
		nguiMng.instance.missionObjID   = nguiMng.instance.missionEntity.objectId;

		SubPartyUI.PreLoadMission(1);

		SubPartyMng.instance.connect.InitSync();

		MultiPlayMng.instance.InitLog();
		dbUser.instance.ClrBaggageFood();

		CoroutineMng.Start( SetupMissionCoroutine() );

		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}

		// ホストが本人の場合は切り替え準備完了通知
		if( hostPlayer.userCode == dbUser.instance.GetUserCode() ){
			MultiPlayMng.instance.CreateProtocol( "HC_MULTI_START_OK" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

				// サーバーに送信
				MultiPlayMng.instance.SendMsg();
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );
		}
	}
	private void RecvMissionStart_OK( IDictionary res ){
		bMissionOK=true;
	}
	/// <summary>
	/// The host resends HC_MULTI_START_OK in answer to a member's request once it has bMissionOK; a
	/// request sent by the host itself is always answered.
	/// </summary>
	private void RecvMissionStart_OK_Request( IDictionary res ){
		string userCode=dbUtil.GetString( res , "userCode" , string.Empty );

		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}
		bool bReq=false;
		if( hostPlayer.userCode == dbUser.instance.GetUserCode() && bMissionOK ){
			bReq=true;
		}
		if( hostPlayer.userCode == userCode ){
			// 再リクエスト
			bReq=true;
		}
		if( bReq ){
			MultiPlayMng.instance.CreateProtocol( "HC_MULTI_START_OK" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

				// サーバーに送信
				MultiPlayMng.instance.SendMsg();
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );
		}
	}
	/// <summary>
	/// Waits for bMissionOK and sends HC_MULTI_START_OK_REQUEST whenever 10 seconds pass without
	/// it. Requests go out at about 10, 20 and 30 seconds; at 40 the count reaches 4 and the
	/// session ends with an error. It stops quietly if multiplayer ends. Once the mission has
	/// started, it leaves the lobby phase, collects the foods of enabled players and builds the
	/// mission with InfoItem.
	/// </summary>
	private IEnumerator SetupMissionCoroutine() {
		{
			int RequestCount=0;
			float requestTime=Time.time;
			while( !bMissionOK ){
				if( requestTime+10.0f <= Time.time ){
					RequestCount++;
					if(RequestCount>3){
						MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
						yield break;
					}

					MultiPlayMng.instance.CreateProtocol( "HC_MULTI_START_OK_REQUEST" , (string ParentKey) => {
						MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
						MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );
		
						// サーバーに送信
						MultiPlayMng.instance.SendMsg();
						// リクエスト完了通知
						MultiPlayMng.instance.CompleteMsg( ParentKey );
					} );
					requestTime=Time.time;
				}

				if( !MultiPlayMng.instance.isMulti ){
					yield break;
				}
				yield return new WaitForEndOfFrame();
			}
		}
		bSyncuser=false;
		bReady=false;

		string myselfFood=null;
		string myself=dbUser.instance.GetUserCode();
		InfoFood.Clear();
		Dictionary<PlayListKey,PlayerInfo> infoList=MultiPlayMng.instance.GetPlayerList();
		foreach( KeyValuePair<PlayListKey,PlayerInfo> map in infoList ){
			if( map.Value.food != null && map.Value.enable ){
				InfoFood.Add( map.Value.food );

				// The local player's food is also passed on its own.
				if( map.Key.userCode == myself ){
					myselfFood=map.Value.food;
				}
			}
		}
		SubPartyUI.SetupMission( 1 , InfoItem , InfoFood , myselfFood , false );
	}
	/// <summary>
	/// Starts a new action round: every player's action-end mark is cleared, the battle connection
	/// enters sync, and bSyncOk is cleared so RecvActStart counts again.
	/// </summary>
	public void RecvDefActSync( IDictionary res ){
		Dictionary<PlayListKey,PlayerInfo> infoList=MultiPlayMng.instance.GetPlayerList();
		foreach( KeyValuePair<PlayListKey,PlayerInfo> map in infoList ){
			map.Value.isActEnd=false;
		}

		SubPartyMng.instance.connect.SetSync();
		MultiPlayMng.instance.bSyncOk=false;
	}

	/// <summary>
	/// Marks the sender's action as ended. The host counts players that have ended or are disabled;
	/// once the count covers the whole list, it broadcasts CS_BATTLE_DEFAULTACTSYNC and sets
	/// bSyncOk, so later reports in the same round are ignored. Example: with three players, one of
	/// them disabled, the second report makes the count 3 and starts the sync.
	/// </summary>
	private void RecvActStart( IDictionary res ){
		string userCode=dbUtil.GetString( res , "userCode" , string.Empty );

		if( MultiPlayMng.instance.bSyncOk ){
			return;
		}

		// 司令塔との同期処理が終了しているので行動終了チェック、
		// ホストは行動終了チェックを行い、全員が行動終了した場合に
		// CS_BATTLE_DEFAULTACTSYNCを発信する
		PlayerInfo player=MultiPlayMng.instance.GetPlayer(userCode);
		if(player!=null){
			player.isActEnd=true;
		}

		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}
		if( hostPlayer.userCode == dbUser.instance.GetUserCode() ){
			int doneCount=0;
			Dictionary<PlayListKey,PlayerInfo> playerList=MultiPlayMng.instance.GetPlayerList();
			foreach( KeyValuePair<PlayListKey,PlayerInfo> info in playerList ){
				if( info.Value.isActEnd || !info.Value.enable ){
					doneCount++;
				}
			}
			if( doneCount >= playerList.Count ){
				// 行動ステートを初期化
				MultiPlayMng.instance.CreateProtocol( "CS_BATTLE_DEFAULTACTSYNC" , (string ParentKey) => {
					MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
					MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );
	
					// サーバーに送信
					MultiPlayMng.instance.SendMsg();
					// リクエスト完了通知
					MultiPlayMng.instance.CompleteMsg( ParentKey );
				} );

				MultiPlayMng.instance.bSyncOk=true;
			}
		}
	}

	/// <summary>
	/// Starts one equipment cycle unless one is already running or queued.
	/// </summary>
	private void RecvAvatarEquip( IDictionary res ){
		if( !bAvatarNext && m_SetAvatarCor == null ){
			m_SetAvatarCor = SetAvatar();
			CoroutineMng.Start( m_SetAvatarCor );
		}
	}
	private void StopSetAvatar() {
		if( m_SetAvatarCor != null ){
			CoroutineMng.Stop( m_SetAvatarCor );
			m_SetAvatarCor = null;
		}
	}
	/// <summary>
	/// Waits for any earlier cycle to finish, then sends its own baggage and waits for a food
	/// update to arrive. Each other player is reset and passed to BuiltMember with orders counting
	/// up from 2, while this client is marked as equipped. IsEquipLoad is then restarted to wait
	/// for everyone.
	/// </summary>
	private IEnumerator SetAvatar() {
		while( bAvatarSet ){
			bAvatarNext=true;
			yield return null;
		}
		bAvatarNext=false;
		bAvatarSet=true;
		bItemFoodSet=false;

		SendBaggageUpdate();

		// A food update from any player raises bItemFoodSet, so this wait can also end on another
		// player's message.
		while( !bItemFoodSet ){
			yield return null;
		}
		bItemFoodSet=false;

		int partyorder=2;
		Dictionary<PlayListKey,PlayerInfo> infoList=MultiPlayMng.instance.GetPlayerList();
		foreach( KeyValuePair<PlayListKey,PlayerInfo> info in infoList ){
			if( !info.Value.mySelf ){
				info.Value.isEquip=false;
				info.Value.isEquipHost=false;
				BuiltMember( 1 , partyorder ,info.Key.userCode );
				partyorder++;
			}else{
				info.Value.isEquip=true;
			}
		}
		StopIsEquipLoadCor();

		StartIsEquipLoadCor();

		m_SetAvatarCor=null;
	}
	/// <summary>
	/// The host records which players reported their equipment loaded; MissionStart waits for all
	/// of them.
	/// </summary>
	private void RecvAvatarEquip_LoadOk( IDictionary res ){
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}

		if( hostPlayer.userCode == dbUser.instance.GetUserCode() ){
			string uCode=dbUtil.GetString( res , "userCode" , null );
			PlayerInfo info=MultiPlayMng.instance.GetPlayer(uCode);
			if(info!=null){
				info.isEquipHost=true;
			}
		}
	}

	/// <summary>
	/// Closes the room on the server and clears the stored room name when the call succeeds.
	/// </summary>
	public void CloseRoom(){
		SessionMng.instance.MultibattleCloseRoom( new CBCommData( (CommData data)=>{
			if( data.IsSuccess() ){
				// もうルーム番が使われることはない。
				MultiPlayMng.instance.sRoomName = string.Empty;
			}
		} ) , MultiPlayMng.instance.sRoomName );
	}
	#region Send
	private void SendPlayerList(int id) {
		MultiPlayMng.instance.CreateProtocol( "CS_PLAYER_LIST" , (string ParentKey) => {
			MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

			// サーバーに送信
			MultiPlayMng.instance.SendMsg();
			// リクエスト完了通知
			MultiPlayMng.instance.CompleteMsg( ParentKey );
		} );
	}

	/// <summary>
	/// Host start flow: broadcast the equipment update, then wait in MissionStart for every player
	/// to report loaded before sending CS_MISSION_START.
	/// </summary>
	public void SendMissionStart() {
		SendAvatarEquip();
		SetMissionStart( nguiMng.instance.missionObjID , nguiMng.instance.missionEntity.index , nguiMng.instance.missionLabelID );
	}
	#endregion
	private void SendAvatarEquip(){
		SetAvatarEquip();
	}
	/// <summary>
	/// Only the host broadcasts the equipment update; other clients return.
	/// </summary>
	public void SetAvatarEquip(){
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}

		if( hostPlayer.userCode == dbUser.instance.GetUserCode() ){
			MultiPlayMng.instance.CreateProtocol( "CS_PLAYER_WEPPON_UPDATE" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

				// サーバーに送信
				MultiPlayMng.instance.SendMsg();
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );
		}
	}

	/// <summary>
	/// Another client has re-entered. Host status goes to the player named hostuserCode only if
	/// that player is enabled, and every other record loses it. If no action sync is running and
	/// this client is that host, it restarts the default action start. The returning user is shown
	/// as a player again in the battle UI.
	/// </summary>
	private void RecvReEnter( IDictionary res ){
		string userCode = dbUtil.GetString( res , "userCode" , string.Empty );
		string hUserCode= dbUtil.GetString( res , "hostuserCode" , null );
		Dictionary<PlayListKey,PlayerInfo> info=MultiPlayMng.instance.GetPlayerList();
		foreach( PlayerInfo pInfo in info.Values ){
			if( pInfo.userCode == hUserCode ){ // ホスト
				if(pInfo.enable){
					pInfo.host=true;
				}
				else{
					pInfo.host=false;
				}
			}else{
				pInfo.host=false;
			}
		}

		if( !SubPartyMng.instance.connect.IsSync() && !MultiPlayMng.instance.bSyncOk ){
			if( hUserCode == dbUser.instance.GetUserCode() ){
				SubPartyMng.instance.connect.MultiSendDefActStart( true );
			}
		}
		Earth.BattleUI.Chara.SetNpc( eGPS.UNUSED , userCode , false );
	}

	/// <summary>
	/// Feeds the serialized state handed on by the previous candidate back into message handling;
	/// an empty string is ignored.
	/// </summary>
	private void RecvHostDownNext( IDictionary res ){
		string data = dbUtil.GetString( res , "serializeTmp" , string.Empty );
		if( data != string.Empty ){
			MultiPlayMng.instance.MessgePush(data);
		}
	}

	/// <summary>
	/// Handles echoes of create, enter and NPC enter. A reconnect adds the user to the log-transfer
	/// list, and the host sends CC_PLAYER_RE_ENTER naming itself when the user is someone else.
	/// Only echoes for this client's own user code go further. A reconnect confirms
	/// ReConnectCoroutine and starts log requests; a first enter sends this client's profile in
	/// CH_PLAYER_LIST_GET for the host to add.
	/// </summary>
	private void RecvInitList( IDictionary res ){
		string userCode = dbUtil.GetString( res , "userCode" , string.Empty );
		bool reConnect  = dbUtil.GetBool( res , "reConnect" , false );
		if(reConnect){
			// ログ転送中リストに登録
			if(!MultiPlayMng.instance.isSync.Contains( userCode )){
				MultiPlayMng.instance.isSync.Add( userCode );
			}

			// ホストならログ転送させる
			PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
			if( hostPlayer != null && hostPlayer.userCode == dbUser.instance.GetUserCode() && userCode != dbUser.instance.GetUserCode() ){
				MultiPlayMng.instance.CreateProtocol( "CC_PLAYER_RE_ENTER" , (string ParentKey) => {
					MultiPlayMng.instance.AddParam( ParentKey , "userCode" , userCode );
					MultiPlayMng.instance.AddParam( ParentKey , "hostuserCode" , dbUser.instance.GetUserCode() );
					MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );
					// サーバーに送信
					MultiPlayMng.instance.SendMsg();
					// リクエスト完了通知
					MultiPlayMng.instance.CompleteMsg( ParentKey );
				} );
			}
		}
		if( userCode != dbUser.instance.GetUserCode() ){
			return;
		}

		if(reConnect){
			bReConnectOk=true;

			if(m_ReqestLogCor==null){
				m_ReqestLogCor=ReqestLog();
				CoroutineMng.Start( m_ReqestLogCor );
			}
		}else{
			long characterId  = dbUtil.GetLong( res , "CharacterNo" , 0 );
			bool npc          = dbUtil.GetBool( res , "npc" , false );

			bool FirstEnter   = dbUtil.GetBool( res , "FirstEnter" , false );

			Earth.Json.Friend data=new Earth.Json.Friend();
			// If the member is not found, the profile goes out empty.
			entityMember mem=dbMember.instance.GetMember( userCode , characterId );
			if( mem != null ){
				SubResumeParty.instance.MemberToSubResumeFriend( data , mem );
			}

			// リクエスト送信遅延実行
			MultiPlayMng.instance.CreateProtocol( "CH_PLAYER_LIST_GET" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
				MultiPlayMng.instance.AddParam( ParentKey , "friend" , data );
				MultiPlayMng.instance.AddParam( ParentKey , "npc" , npc );
				MultiPlayMng.instance.AddParam( ParentKey , "FirstEnter" , FirstEnter );
				MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

				// サーバーに送信
				MultiPlayMng.instance.SendMsg();
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );
		}
	}

	/// <summary>
	/// Handles a leave. Without a known host, it ends the session only when the leaver is this
	/// client or a leader is named. Own leaves, and all leaves after the incentive, are ignored. A
	/// host leave ends the lobby; mid-mission it hands host status on and refreshes the room
	/// password. A member leave disables that player. Both update the UI and sync state, and in the
	/// lobby without ready they schedule RoomLeaveCoroutine.
	/// </summary>
	private void RecvLeave( IDictionary res ){
		string userCode = dbUtil.GetString( res , "userCode" , string.Empty );
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			string lUserCode = dbUtil.GetString( res , "leaderUserCode" , string.Empty );
			if( userCode != dbUser.instance.GetUserCode() && lUserCode == string.Empty ){
				return;
			}
			MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
			return;
		}

		if( userCode == dbUser.instance.GetUserCode() ){
			return;
		}

		if( bChangeOff ){
			return;
		}

		if( hostPlayer.userCode == userCode ){ // ホスト
			if( bSyncuser ){
				MultiErrorEnd(eMULTI_LEAVE_ERROR.MEMBER_LOBBY);
				return;
			}
			else{
				// If the dungeon start has not finished, the session ends instead of handing host
				// status on.
				if( !svProgressMng.instance.sessionData.isFinishExplorationDungeonStart ){
					MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
					return;
				}
				hostPlayer.host=false;
				hostPlayer.enable=false;
				string lUserCode = dbUtil.GetString( res , "leaderUserCode" , string.Empty );
				PlayerInfo lPlayer=MultiPlayMng.instance.GetPlayer(lUserCode);
				if(lPlayer!=null && lPlayer.enable){
					lPlayer.host=true;
				}else{
					int index;
					// Fallback when the named leader is missing or disabled: players are looked up
					// by index from 0 up to the list count, and the first enabled one becomes
					// host.
					for( index = 0; index < MultiPlayMng.instance.GetPlayerList().Count; index++ ) {
						PlayerInfo mPlayer=MultiPlayMng.instance.GetPlayer(index);
						if(mPlayer.enable){
							mPlayer.host=true;
							lPlayer=mPlayer;
							break;
						}
					}
				}
				// パスワードの再設定
				SessionMng.instance.MultibattleGetRoomKey( new CBCommData( (CommData data)=>{
					// パスワードの再設定
					NetworkUtil.SetRoomPassword( SessionUtil.JsonToMultibattleGetRoomKey( data ) );
				} ) , MultiPlayMng.instance.sRoomName );

				if(!bSyncuser){
					if(!SubPartyMng.instance.m_isForceEndMulti){
						string leader=null;
						if( lPlayer != null ){
							leader=lPlayer.friend.name;
						}
						// The disconnect dialog names the old host and, if one was found, the new
						// leader. It is skipped once a force end is under way.
						Earth.BattleUI.Disconnect.Open( hostPlayer.friend.name , leader );
					}
				}
			}
		}else{
			PlayerInfo info=MultiPlayMng.instance.GetPlayer( userCode );
			if(info != null ){
				info.enable=false;
				if(!bSyncuser){
					if(!SubPartyMng.instance.m_isForceEndMulti){
						Earth.BattleUI.Disconnect.Open( info.friend.name );
					}
				}
			}
		}
		if( MultiPlayMng.instance.isSync.Contains( userCode ) ){
			MultiPlayMng.instance.isSync.Remove( userCode );
		}

		// ステータス更新
		Earth.BattleUI.Chara.SetNpc( eGPS.UNUSED , userCode , true );

		PlayerInfo pInfo=MultiPlayMng.instance.GetPlayer( userCode );
		if( pInfo != null ){
			// Clears the leaver's target slot on the battle connection.
			SubPartyMng.instance.connect.MultiSendTarget( pInfo.index , false , 0 ); 
		}

		// Read again after a possible handover, so the host flag and the default action restart
		// follow the new host.
		hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}
		Earth.BattleUI.Switch.SetHostPlayerFlag( eGPS.USE , ( hostPlayer.userCode == dbUser.instance.GetUserCode() ) );
		if( !SubPartyMng.instance.connect.IsSync() && !MultiPlayMng.instance.bSyncOk ){
			if( hostPlayer!=null && hostPlayer.userCode == dbUser.instance.GetUserCode() ){
				SubPartyMng.instance.connect.MultiSendDefActStart( true );
			}
		}

		// メンバーが出て行ったイベント
		if( bSyncuser && !bReady ){
			StartRoomLeaveCoroutine( userCode );
		}
	}

	/// <summary>
	/// Keeps the session token addressed to this user from the token list that the host broadcasts
	/// after a room sync.
	/// </summary>
	private void RecvToken( IDictionary res ){
		IList list=(IList)res["TokenList"];

		foreach( IDictionary tmp in list ){
			string uCode  = dbUtil.GetString( tmp , "userCode" , null );
			if(uCode == dbUser.instance.GetUserCode()){
				SessionMng.instance.m_multiToken  = dbUtil.GetString( tmp , "token" , null );				
			}
		}
	}

	/// <summary>
	/// Keepalive: answers a probe for this user with SS_PLAYER_LIVE and resets the timeout clock.
	/// </summary>
	private void RecvLive( IDictionary res ){
		string userCode = dbUtil.GetString( res , "userCode" , string.Empty );
		if( userCode != dbUser.instance.GetUserCode() ){
			return;
		}
		MultiPlayMng.instance.CreateProtocol( "SS_PLAYER_LIVE" , (string ParentKey) => {
			MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
			MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );
			MultiPlayMng.instance.SendMsg();
			MultiPlayMng.instance.CompleteMsg( ParentKey );
		} );
		LiveTime=0.0f;
	}
	private void StartCoroutineLive() {
		if( m_CoroutineLive == null ){
			m_CoroutineLive=CoroutineLive();
			CoroutineMng.Start( m_CoroutineLive );
		}
	}
	private void StopCoroutinLive() {
		if( m_CoroutineLive != null ){
			CoroutineMng.Stop( m_CoroutineLive );
			m_CoroutineLive=null;
		}
	}
	/// <summary>
	/// Watches the connection each frame. 60 seconds without a keepalive end the session with a
	/// time-up error. A closed socket ends it with an error only if the lobby phase was seen since
	/// this watch started, and bChangeOff ends the watch without error. On exit it resets LiveTime
	/// and its field, so StartCoroutineLive can run it again.
	/// </summary>
	private IEnumerator CoroutineLive(){
		bool bSyncuserTrued=false;
		while(true){
			if(!bSyncuserTrued && bSyncuser){
				bSyncuserTrued=true;
			}
			yield return null;
			LiveTime+=Time.deltaTime;
			if(bChangeOff){
				break;
			}
			if( LiveTime >= 60.0f ){
				// タイムアウト　絶対にエラーに遷移する
				MultiErrorEnd(eMULTI_LEAVE_ERROR.MEMBER_TIMEUP);
				break;
			}
			if(MultiPlayMng.instance.NetState==MultiPlayMng.eNetState.Close){
				if( bSyncuserTrued ){
					// ロビーに入った後にソケットが切れた　>　エラーに遷移
					MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
				}
				break;
			}
		}
		LiveTime=0.0f;
		m_CoroutineLive=null;
	}

	#region Unity系
	/// <summary>
	/// Tells the room when the app is paused or resumed. In the lobby, a closed socket ends the
	/// session at once; during a mission, only a resume that finds the socket closed does.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if( MultiPlayMng.instance.isMulti ){
			MultiPlayMng.instance.CreateProtocol( "SS_PLAYER_SUSPEND" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
				MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );
				MultiPlayMng.instance.AddParam( ParentKey , "suspend" , ((pause)?1:0) );
				// サーバーに送信
				MultiPlayMng.instance.SendMsg();
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );
			if(bSyncuser){
				if(MultiPlayMng.instance.NetState==MultiPlayMng.eNetState.Close){
					MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
				}
			}else{
				if(!pause && MultiPlayMng.instance.NetState==MultiPlayMng.eNetState.Close){
					MultiErrorEnd(eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX);
				}
			}
		}
	}

	#endregion

	#region スタンプ
	/// <summary>
	/// Plays the received stamp for its sender through the callback set in Init.
	/// </summary>
	private void RecvStamp( IDictionary res ){
		// 送信元と対象者
		string uCode   = dbUtil.GetString( res , "userCode" , string.Empty );
		string stampId = dbUtil.GetString( res , "StampId" , string.Empty );

		// スタンプ再生コールバック
		cbStampRecv( uCode , stampId );
	}
	#endregion
	/// <summary>
	/// Records a player's standby flag. When the host turns standby off, leaves of disabled players
	/// that were held back are processed now. On standby, non-host clients hide the member view,
	/// close the retry dialog and show a host-ready label; otherwise they remove the label. Either
	/// way they close the item, food and dungeon detail scenes. bReady follows the host's standby
	/// on every client.
	/// </summary>
	private void RecvStandby( IDictionary res ){
		string userCode = dbUtil.GetString( res , "userCode" , string.Empty );
		bool standby    = dbUtil.GetBool( res , "standby" , false );

		PlayerInfo info=MultiPlayMng.instance.GetPlayer( userCode );
		if(info != null){
			info.standby=standby;
		}

		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer != null ){
			if( hostPlayer.userCode == userCode ){
				// ホスト
				if(!standby){
					Dictionary<PlayListKey,PlayerInfo> pInfo=MultiPlayMng.instance.GetPlayerList();
					foreach( PlayerInfo player in pInfo.Values ){
						if(!player.enable){
							StartRoomLeaveCoroutine( player.userCode );
						}
					}
				}
				if( hostPlayer.userCode == dbUser.instance.GetUserCode() ){
					// ホストの場合は、処理を打ち切る。
				}else{
					euiMultiLobby multiLobby=nguiMng.instance.GetScene<euiMultiLobby>();
					if( standby ){
						if(multiLobby != null){
							multiLobby.DispOffMemberView(false);
							if(multiLobby.bDialog){
								// A pending leave dialog is left open.
								if( !IsWaitingDialog() ){
									Earth.Dialog.DispOff();
								}
								multiLobby.bDialog=false;
							}
						}

						msgInfo msg=new msgInfo( "SYS_MULTI_HOST_READY" , eMsgKind.NORMAL );
						if( !IsWaitingDialog() ){
							Earth.DialogLabel.Disp( msg );
						}
					}else{
						nguiMng.instance.EndScene<euiDialogLabel>();
					}

					// ダイアログが閉じてしまった場合のクローズ処理
					nguiMng.instance.EndScene<euiDungeonItemSelect>();
					nguiMng.instance.EndScene<euiDungeonItem>();
					nguiMng.instance.EndScene<euiDungeonItemTake>();
					nguiMng.instance.EndScene<euiItemDetail>();
					nguiMng.instance.EndScene<euiMultiFoodResetting>();
					nguiMng.instance.EndScene<euiMultiFoodSelect>();
					nguiMng.instance.EndScene<euiMultiFoodSetEffect>();

					nguiMng.instance.EndScene<euiDungeonDetail>();
					nguiMng.instance.EndScene<euiDungeonDetailList>();
				}
				bReady=standby;
			}else{
				// ホストではない
				euiMultiLobby multiLobby = nguiMng.instance.GetScene<euiMultiLobby>();
				if(multiLobby != null){
					multiLobby.UpdeteSetActive();
				}
			}
		}
	}

	/// <summary>
	/// Stores the pause field on the player. A watch starts only when a player changes from not
	/// paused to paused and no watch is running. An unknown user keeps last at true, so no watch
	/// starts for it.
	/// </summary>
	private void RecvSuspendResume( IDictionary res ){
		bool last=true;
		string userCode = dbUtil.GetString( res , "userCode" , string.Empty );
		bool resume    = dbUtil.GetBool( res , "pause" , false );

		PlayerInfo info=MultiPlayMng.instance.GetPlayer( userCode );
		if(info != null){
			last=info.pause;
			info.pause=resume;
		}
		if( !last && resume &&  m_SuspendResumeCor == null ){
			m_SuspendResumeCor = SuspendResumeCoroutine(userCode);
			CoroutineMng.Start( m_SuspendResumeCor );
		}
	}
	private void StopSuspendResumeCoroutine() {
		if( m_SuspendResumeCor != null ){
			CoroutineMng.Stop( m_SuspendResumeCor );
			m_SuspendResumeCor = null;
		}
	}
	/// <summary>
	/// Checks once a second whether the player has resumed. When waitcount reaches 10 while the
	/// player is still paused, a kick for that player is sent.
	/// </summary>
	private IEnumerator SuspendResumeCoroutine(string userCode){
		float waitcount=0.0f;
		PlayerInfo info=MultiPlayMng.instance.GetPlayer( userCode );
		if( info == null ){
			m_SuspendResumeCor=null;
			yield break;
		}

		while(true){
			if( !info.pause ){
				break;
			}
			if( waitcount >= 10.0f ){
				// 一定時間復帰しない場合は、キックする
				MultiPlayMng.instance.CreateProtocol( "HC_MULTI_KICK" , (string ParentKey) => {
					MultiPlayMng.instance.AddParam( ParentKey , "targetUserCode" , userCode );
					MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

					// サーバーに送信
					MultiPlayMng.instance.SendMsg(true);
					// リクエスト完了通知
					MultiPlayMng.instance.CompleteMsg( ParentKey );
				} );
				break;
			}
			yield return new WaitForSeconds( 1.0f );
			waitcount+=Time.deltaTime;
		}
		m_SuspendResumeCor=null;
	}

	private void RecvChangeOff( IDictionary res ){
		bChangeOff=true;
	}

	/// <summary>
	/// Records another player's treasure box find on this client's party 1 progress entry for that
	/// time. time is read as TimeSpan ticks, and finds with zero items or no matching entry are
	/// ignored.
	/// </summary>
	private void RecvTreasureBox( IDictionary res ){
		string userCode = dbUtil.GetString( res , "userCode" , string.Empty );
		if( userCode != dbUser.instance.GetUserCode() ){
			string itemId       = dbUtil.GetString( res , "itemid1" , string.Empty );
			int    itemCnt      = dbUtil.GetInt( res , "itemnum1" , 0 );
			string tBoxId       = dbUtil.GetString( res , "treasureBoxId" , string.Empty );
			long   time         = dbUtil.GetLong( res , "time" , 0 );

			TimeSpan ts=new TimeSpan(time);
			entityProgressDetails data=dbProgressDetails.instance.Get( 1 , ts );
			if( itemCnt != 0 && data != null ){
				data.frienditemid1.Add( itemId );
				data.frienditemnum1.Add( itemCnt );
				data.friendtreasureBoxId.Add( tBoxId );
				data.frienduserCode.Add( userCode );
			}
		}
	}

	private void RecvTreasureOpenFlag( IDictionary res ){
		string userCode     = dbUtil.GetString( res , "userCode" , string.Empty );
		bool openFlag       = dbUtil.GetBool( res , "openFlag" , false );

		PlayerInfo info=MultiPlayMng.instance.GetPlayer( userCode );
		if(info != null){
			info.OpenFlag=openFlag;
		}
	}

	/// <summary>
	/// Host only: marks the room as searchable or not on the server, ignoring the reply, and
	/// broadcasts the new isSearch state.
	/// </summary>
	public void SetRoomStatus(bool Search){
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null || hostPlayer.userCode != dbUser.instance.GetUserCode() ){
			return;
		}

		SessionMng.instance.RoomReadyRoom( new CBCommData( (CommData data)=>{
			// サーバ値の取得を行わず
		} ) , MultiPlayMng.instance.sRoomName , Search );

		// PlayerList更新
		MultiPlayMng.instance.CreateProtocol( "SS_PLAYER_STATUS" , (string ParentKey) => {
			MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
			MultiPlayMng.instance.AddParam( ParentKey , "isSearch" , Search );
			MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

			// サーバーに送信
			MultiPlayMng.instance.SendMsg( true );
			// リクエスト完了通知
			MultiPlayMng.instance.CompleteMsg( ParentKey );
		} );
	}

	#region ログ転送
	private void StopRequestLog() {
		if( m_ReqestLogCor != null ){
			CoroutineMng.Stop( m_ReqestLogCor );
			m_ReqestLogCor=null;
		}
	}
	/// <summary>
	/// Asks the host for log entries from the current log count every 5 seconds until RecvLogPush
	/// sets bLogPushOk. After the fifth unanswered request the client kicks itself: requests go out
	/// at 0, 5, 10, 15 and 20 seconds, and the kick follows at 25.
	/// </summary>
	private IEnumerator ReqestLog(){
		int ReqestCount=0;

		bLogPushOk=false;
		while( !bLogPushOk){
			MultiPlayMng.instance.CreateProtocol( "CS_PLAYER_LOG_REQ" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
				MultiPlayMng.instance.AddParam( ParentKey , "LogCount" , MultiPlayMng.instance.GetLogCount() );
				MultiPlayMng.instance.AddParam( ParentKey , "LogOff" , true );
				MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

				// サーバーに送信
				MultiPlayMng.instance.SendMsg(true);
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );

			yield return new WaitForSeconds(5.0f);
			ReqestCount++;
			if(ReqestCount>=5){
				// ロビーに入った後にログ転送のやり取りで失敗した場合
				MultiPlayMng.instance.CreateProtocol( "HC_MULTI_KICK" , (string ParentKey) => {
					MultiPlayMng.instance.AddParam( ParentKey , "targetUserCode" , dbUser.instance.GetUserCode() );
					MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

					// サーバーに送信
					MultiPlayMng.instance.SendMsg(true);
					// リクエスト完了通知
					MultiPlayMng.instance.CompleteMsg( ParentKey );
				} );

				break;
			}
		}

		m_ReqestLogCor=null;
	}

	/// <summary>
	/// Marks the requester as enabled again. The host replies with every log entry from the
	/// requested count on; with count 3 and seven stored entries, that is keys Log3 to Log6.
	/// </summary>
	private void RecvLogReq( IDictionary res ){
		string userCode = dbUtil.GetString( res , "userCode" , null );
		PlayerInfo info=MultiPlayMng.instance.GetPlayer( userCode );
		if( info != null ){
			info.enable=true;
		}

		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}
		if( hostPlayer.userCode != dbUser.instance.GetUserCode() ){
			return;
		}

		int LogCount = dbUtil.GetInt( res , "LogCount" , 0 );

		// リクエスト送信遅延実行
		MultiPlayMng.instance.CreateProtocol( "HC_PLAYER_LOG_PUSH" , (string ParentKey) => {
			MultiPlayMng.instance.AddParam( ParentKey , "userCode" , userCode );
			MultiPlayMng.instance.AddParam( ParentKey , "hostuserCode" , dbUser.instance.GetUserCode() );
			MultiPlayMng.instance.AddParam( ParentKey , "LogCount" , LogCount );
			object[] list = MultiPlayMng.instance.GetMessageLog().ToArray();
			for(int i = LogCount;i<list.Length;i++){
				MultiPlayMng.instance.AddParam( ParentKey , "Log"+i , list[i] );
			}
			MultiPlayMng.instance.AddParam( ParentKey , "LogOff" , true );
			MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

			// サーバーに送信
			MultiPlayMng.instance.SendMsg(true);
			// リクエスト完了通知
			MultiPlayMng.instance.CompleteMsg( ParentKey );
		} );
	}

	/// <summary>
	/// Accepts a log push for this client: it gives host status back to the sender's host, then
	/// replays the entries. All keys of the message except six count as log entries, so LogCount 3
	/// in a message of 10 keys replays Log3 to Log6. With nothing new and this client named as
	/// host, it hands the serialized state on with HC_MULTI_HOST_DOWN_NEXT. It always ends with
	/// CH_PLAYER_LOG_END.
	/// </summary>
	private void RecvLogPush( IDictionary res ){
		string userCode  = dbUtil.GetString( res , "userCode" , null );
		if( userCode != dbUser.instance.GetUserCode() ){
			return;
		}
		bLogPushOk=true;

		string hUserCode = dbUtil.GetString( res , "hostuserCode" , null );
		// ホスト権限再設定
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetPlayer( hUserCode );
		if( hostPlayer != null ){
			hostPlayer.host=true;
		}

		int stLogCount    = dbUtil.GetInt( res , "LogCount" , 0 );
		int nextLogCount  = stLogCount + res.Count - 6;
		int subLog        = nextLogCount - stLogCount;
		if( 0 < subLog ){
			for( int i=stLogCount ; i<nextLogCount ; i++ ){
				string Log  = res["Log"+i] as string;
				if(Log != null){
					MultiPlayMng.instance.MessgePush( Log );
				}
			}
		}else if( userCode == hUserCode ){
			// 差分がない場合は、もう見つかっているかもしれないから、見つかっていなければ次の引き継ぎに行ってもらう
			MultiPlayMng.instance.CreateProtocol( "HC_MULTI_HOST_DOWN_NEXT" , (string ParentKey) => {
				MultiPlayMng.instance.AddParam( ParentKey , "serializeTmp" , MultiPlayMng.instance.serializeTmp );
				MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );
				// サーバーに送信
				MultiPlayMng.instance.SendMsg();
				// リクエスト完了通知
				MultiPlayMng.instance.CompleteMsg( ParentKey );
			} );
		}
		// ログ終了通知
		MultiPlayMng.instance.CreateProtocol( "CH_PLAYER_LOG_END" , (string ParentKey) => {
			MultiPlayMng.instance.AddParam( ParentKey , "userCode" , userCode );
			MultiPlayMng.instance.AddParam( ParentKey , "LogOff" , true );
			MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

			// サーバーに送信
			MultiPlayMng.instance.SendMsg(true);
			// リクエスト完了通知
			MultiPlayMng.instance.CompleteMsg( ParentKey );
		} );

		return;
	}

	/// <summary>
	/// Removes the user from the log-transfer list once its transfer has ended.
	/// </summary>
	private void RecvLogEnd( IDictionary res ){
		string userCode  = dbUtil.GetString( res , "userCode" , null );
		// ログ転送中リストから除外
		if( MultiPlayMng.instance.isSync.Contains( userCode ) ){
			MultiPlayMng.instance.isSync.Remove( userCode );
		}
	}
	#endregion

	#region 装備ロード
	/// <summary>
	/// Marks the given player's equipment as loaded.
	/// </summary>
	private void BuiltMember( int partynum , int partyorder , string userCode ) {
		PlayerInfo info=MultiPlayMng.instance.GetPlayer( userCode );
		if( info != null ){
			info.isEquip=true;
		}
	}
	private void StartIsEquipLoadCor() {
		if( m_IsEquipLoadCor == null ){
			m_IsEquipLoadCor=IsEquipLoad();
			CoroutineMng.Start( m_IsEquipLoadCor );
		}
	}
	private void StopIsEquipLoadCor() {
		if( m_IsEquipLoadCor != null ){
			CoroutineMng.Stop( m_IsEquipLoadCor );
			m_IsEquipLoadCor=null;
		}
	}
	/// <summary>
	/// Once every player is equipped or disabled, it swaps party orders so each player's member
	/// record takes the order of slot index+1. It then reports CS_PLAYER_WEPPON_LOADOK and ends the
	/// equipment cycle. Until then it checks once a second, and it gives up when count passes 30.
	/// </summary>
	private IEnumerator IsEquipLoad() {
		float count=0.0f;
		while(true){
			int EquipOk=0;
			Dictionary<PlayListKey,PlayerInfo> infoList=MultiPlayMng.instance.GetPlayerList();
			foreach( KeyValuePair<PlayListKey,PlayerInfo> info in infoList ){
				if(info.Value.isEquip || !info.Value.enable){
					EquipOk++;
				}
			}
			if( EquipOk >= infoList.Count ){
				foreach( PlayerInfo info in infoList.Values ){
					int order=1;
					while( order <= infoList.Count ){
						entityMember tmp1=dbMember.instance.GetMember( 1 , order );
						// Example: a player with index 0 found at order 2 swaps partyorder between
						// that record and the slot 1 record.
						if( tmp1.userid == info.userCode && tmp1.characterId == info.characterId ){
							entityMember tmp2=dbMember.instance.GetMember( 1 , info.index+1 );
							int tmp=tmp2.partyorder;
							tmp2.partyorder=tmp1.partyorder;
							tmp1.partyorder=tmp;
							break;
						}
						order++;
					}
				}
				MultiPlayMng.instance.CreateProtocol( "CS_PLAYER_WEPPON_LOADOK" , (string ParentKey) => {
					MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
					MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

					// サーバーに送信
					MultiPlayMng.instance.SendMsg();
					// リクエスト完了通知
					MultiPlayMng.instance.CompleteMsg( ParentKey );
				} );
				bAvatarSet=false;
				break;
			}else{
				yield return new WaitForSeconds( 1.0f );
				count+=Time.deltaTime;

				if(count > 30.0f){
					break;
				}
			}
		}
		m_IsEquipLoadCor = null;
	}
	#endregion

	#region その他のローディング処理

	#region 探索開始
	/// <summary>
	/// Host only; a second call while MissionStart is still waiting does nothing.
	/// </summary>
	public void SetMissionStart( string DungeonId , int MissionIdx , string DungeonLabelId ) {
		PlayerInfo hostPlayer=MultiPlayMng.instance.GetHostPlayer();
		if( hostPlayer == null ){
			return;
		}

		if( hostPlayer.userCode != dbUser.instance.GetUserCode() ){
			// ホスト以外は処理しない
			return;
		}

		if( m_MissionStartCor == null ){
			m_MissionStartCor = MissionStart( DungeonId , MissionIdx , DungeonLabelId );
			CoroutineMng.Start( m_MissionStartCor );
		}
	}
	public void StopMissionStartCor() {
		if( m_MissionStartCor != null ){
			CoroutineMng.Stop( m_MissionStartCor );
			m_MissionStartCor=null;
		}
	}
	/// <summary>
	/// Waits until every player has reported its equipment loaded to the host or is disabled, then
	/// broadcasts the dungeon id, mission index and label in CS_MISSION_START.
	/// </summary>
	private IEnumerator MissionStart(string DungeonId , int MissionIdx , string DungeonLabelId) {
		float count=0.0f;
		while(true){
			int EquipOk=0;
			Dictionary<PlayListKey,PlayerInfo> infoList=MultiPlayMng.instance.GetPlayerList();
			foreach( KeyValuePair<PlayListKey,PlayerInfo> info in infoList ){
				if(info.Value.isEquipHost || !info.Value.enable){
					EquipOk++;
				}
			}
			if( EquipOk >= infoList.Count ){
				MultiPlayMng.instance.CreateProtocol( "CS_MISSION_START" , (string ParentKey) => {
					MultiPlayMng.instance.AddParam( ParentKey , "DungeonId" , DungeonId );
					MultiPlayMng.instance.AddParam( ParentKey , "MissionIdx" , MissionIdx );
					MultiPlayMng.instance.AddParam( ParentKey , "DungeonLabelId" , DungeonLabelId );
					MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

					// サーバーに送信
					MultiPlayMng.instance.SendMsg();
					// リクエスト完了通知
					MultiPlayMng.instance.CompleteMsg( ParentKey );
				} );
				break;
			}else{
				yield return new WaitForSeconds( 1.0f );
				count+=Time.deltaTime;

				if(count > 30.0f){
					break;
				}
			}
		}
		m_MissionStartCor = null;
	}
	#endregion
	#endregion

	#region チーム情報同期
	/// <summary>
	/// Sends the enabled players' codes, characters and foods to the room sync service, then
	/// broadcasts the returned token list. Nothing is sent while a force end or kick is pending, or
	/// when the battle connection is not in multi mode.
	/// </summary>
	private void syncuser(){
		List<commMultiSyncUser> userdata=new List<commMultiSyncUser>();
		Dictionary<PlayListKey,PlayerInfo> infoList=MultiPlayMng.instance.GetPlayerList();
		foreach( KeyValuePair<PlayListKey,PlayerInfo> info in infoList ){
			if(info.Value.enable){
				commMultiSyncUser data = new commMultiSyncUser ();
				data.userCode    = info.Value.userCode;
				data.characterId = (int)info.Value.characterId;
				data.foodId      = info.Value.food;
				userdata.Add( data );
			}
		}
		if( SubPartyMng.instance.connect.IsMultiConnect() ){
			if( SubPartyMng.instance.m_isForceEndMulti ){
				return;
			}
			if( MultiPlayMng.instance.bKick ){
				return;
			}
			SessionMng.instance.RoomSyncUser( new CBCommData( (CommData data)=>{
				IList TokenList=SessionUtil.JsonToExplorationMultiSyncUser( data );
				// トークンを配信
				MultiPlayMng.instance.CreateProtocol( "HC_MULTI_TOKEN" , (string ParentKey) => {
					MultiPlayMng.instance.AddParam( ParentKey , "TokenList" , TokenList );
					MultiPlayMng.instance.AddParam( ParentKey , "LogOff" , true );
					// サーバーに送信
					MultiPlayMng.instance.SendMsg();
					// リクエスト完了通知
					MultiPlayMng.instance.CompleteMsg( ParentKey );
				} );
			} ) , MultiPlayMng.instance.sRoomName , userdata );
		}
	}
	#endregion

	#region 金剛力Npc登録
	/// <summary>
	/// Fills empty places with NPCs: for party 0 orders 1 to 3 whose character is not in the player
	/// list, it sends CC_PLAYER_ENTER_NPC until the total reaches 4. Example: with 2 players and
	/// order 1 already present, orders 2 and 3 are sent, which makes 4.
	/// </summary>
	public void SetNpcCheck(){
		Dictionary<PlayListKey,PlayerInfo> infoList=MultiPlayMng.instance.GetPlayerList();
		if( infoList.Count < 4 ){
			int npcNum=0;
			for( int i=0 ; i < 3 ; ++i ){
				bool check=true;
				entityMember mem=dbMember.instance.GetMember( 0 , i+1 );
				if( mem != null ){
					foreach( KeyValuePair<PlayListKey,PlayerInfo> info in infoList ){
						if( mem.characterId == info.Value.characterId ){
							check=false;
							break;
						}
					}
					if( check ){
						MultiPlayMng.instance.CreateProtocol( "CC_PLAYER_ENTER_NPC" , (string ParentKey) => {
							MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
							MultiPlayMng.instance.AddParam( ParentKey , "CharacterNo" , mem.characterId );
							MultiPlayMng.instance.AddParam( ParentKey , "npc" ,  true );
							MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );

							// サーバーに送信
							MultiPlayMng.instance.SendMsg();
							// リクエスト完了通知
							MultiPlayMng.instance.CompleteMsg( ParentKey );
						} );
						npcNum++;
						if( infoList.Count+npcNum >= 4 ){ break; }
					}
				}
			}
		}
	}
	#endregion

	#region メンバーが出て行った時には少し待ってから
	/// <summary>
	/// Removal happens only in the lobby phase; players who leave mid-mission stay in the list as
	/// disabled.
	/// </summary>
	private void StartRoomLeaveCoroutine( string userCode ){
		if( bSyncuser ){
			CoroutineMng.Start( RoomLeaveCoroutine( userCode ) );
		}
	}
	private int CompareKeyValuePair( KeyValuePair<PlayListKey,PlayerInfo> x , KeyValuePair<PlayListKey,PlayerInfo> y ){
		return x.Value.index.CompareTo( y.Value.index );
	}
	/// <summary>
	/// Waits for pending list pushes and for the host's standby to clear. If still in the lobby, it
	/// removes the leaver and renumbers the rest by old index without gaps, so indices 0, 2, 3
	/// become 0, 1, 2. It then places members in the party slots again, updates the lobby and
	/// resends baggage with syncOrder.
	/// </summary>
	private IEnumerator RoomLeaveCoroutine( string userCode ){
		while(0<bListPush){
			yield return (Time.deltaTime);
		}
		while( bReady ){
			yield return null;
		}
		if( !bSyncuser ){
			yield break;
		}
		// Holds this client's own user code, used to tell its own entry from the others.
		string hostuserCode=dbUser.instance.GetUserCode();

		dbUser.instance.ClearOthersData();
		localOrderReset();
		MultiPlayMng.instance.RemovePlayer( userCode );

		Dictionary<PlayListKey,PlayerInfo> info=MultiPlayMng.instance.GetPlayerList();
		List<KeyValuePair<PlayListKey,PlayerInfo>> list=new List<KeyValuePair<PlayListKey,PlayerInfo>>(info);
		list.Sort( CompareKeyValuePair );

		int index=0;
		foreach( KeyValuePair<PlayListKey,PlayerInfo> map in list ){
			map.Value.index=index;
			index++;
		}

		foreach( KeyValuePair<PlayListKey,PlayerInfo> map in info ){
			// メムの更新
			entityMember mem=dbMember.instance.GetMember( 1 , map.Value.index+1 );
			if( map.Key.userCode == hostuserCode ){ // 自分自身
				entityMember lMem=dbMember.instance.GetMember( map.Value.userCode , map.Value.characterId );
				if( lMem != null ){
					if( mem.partynum != lMem.partynum || mem.partyorder != lMem.partyorder ) {
						lMem.partynum   = 1;
						lMem.partyorder = map.Value.index+1;
						mem.partynum = 1;
						mem.partyorder = map.Value.index+5;
					}
				}
			}else{
				// プレイヤーの情報を適応
				Scene.instance.SubResumeFriendToMemberNoSession( mem , map.Value.friend , false );
			}
		}
		euiMultiLobby multiLobby = nguiMng.instance.GetScene<euiMultiLobby>();
		if( multiLobby != null ){
			multiLobby.PlayerUnjoinLobby( userCode );
		}
		SendBaggageUpdate( true );

		yield return null;
	}
	#endregion

	#region バゲージ送信
	#region 送受信
	/// <summary>
	/// Builds and sends this client's baggage: the baggage food only when some is held, and each
	/// baggage slot whose item is still in the inventory. InfoFood and InfoItem are refreshed along
	/// the way for SetupMission. syncOrder asks the host to re-sync the room after it receives
	/// this.
	/// </summary>
	public void SendBaggageUpdate(bool syncOrder = false){
		// リクエスト送信遅延実行
		MultiPlayMng.instance.CreateProtocol( "CH_PLAYER_FOOD_GET" , (string ParentKey) => {
			InfoFood.Clear();
			infoItem inf=dbUser.instance.GetBaggageFood();
			if( inf != null ){
				infoItem food=dbUser.instance.GetItem( inf.mItem.id );
				if( food != null && 0<food.num ){
					InfoFood.Add( inf.mItem.id );
				}
			}

			InfoItem.Clear();
			List<simpleitemList> itemList=new List<simpleitemList>();
			for( int i=0 ; i<GAMEDEFINE.BAGGAGE_ITEM_MAX ; ++i ){
				infoItem inf2=dbUser.instance.GetBaggageItem(i);
				if( inf2 != null ){
					infoItem item=dbUser.instance.GetItem( inf2.mItem.id );
					if( item != null ){
						InfoItem.Add( new infoItem( inf2.mItem.id , inf2.num , null ) );
						itemList.Add( new simpleitemList( inf2.mItem.id , inf2.num ) );
					}
				}
			}
			MultiPlayMng.instance.AddParam( ParentKey , "userCode" , dbUser.instance.GetUserCode() );
			if( 0 < InfoFood.Count ){
				MultiPlayMng.instance.AddParam( ParentKey , "food" , InfoFood[0] );
			}
			MultiPlayMng.instance.AddParam( ParentKey , "items" , (object)itemList );
			MultiPlayMng.instance.AddParam( ParentKey , "syncOrder" , syncOrder );
			MultiPlayMng.instance.AddParam( ParentKey , "sendDt" , EarthUtil.NowUnixTime() );
			MultiPlayMng.instance.AddParam( ParentKey , "LogOff" , true );

			// サーバーに送信
			MultiPlayMng.instance.SendMsg();
			// リクエスト完了通知
			MultiPlayMng.instance.CompleteMsg( ParentKey );
		} );
	}
	#endregion
	/// <summary>
	/// Undoes the guest placement in three passes. In party 1 slots 1 to 4, other players' records
	/// move to orders 5 to 8, and the own record leaves the party and takes its position in the
	/// member list as its order. Party 0 slots 1 to 4 are then marked as party 1. Last, party 1
	/// slots 1 to 4 leave, and slots 5 to 8 are renumbered 1 to 4.
	/// </summary>
	private void localOrderReset() {
		for( int i=0 ; i<4 ; ++i ) {
			entityMember mem = dbMember.instance.GetMember( 1 , 1+i );
			if(mem != null){
				if( mem.userid != dbUser.instance.GetUserCode() ) {
					mem.partyorder = 5+i;
				} else {
					mem.partynum   = 0;
					for( int j=0 ; j<dbMember.instance.Count() ; ++j ) {
						if( dbMember.instance.Get( j ).characterId == mem.characterId ) {
							mem.partyorder = j+1;
							break;
						}
					}
				}
			}
		}
		for( int i=0 ; i<4 ; ++i ) {
			entityMember mem = dbMember.instance.GetMember( 0 , 1+i );
			if(mem != null){
				mem.partynum   = 1;
			}
		}
		for( int i=0 ; i<4 ; ++i ) {
			entityMember pInfo=dbMember.instance.GetMember( 1 , 1+i );
			if(pInfo != null){
				pInfo.partynum=0;
			}
			pInfo=dbMember.instance.GetMember( 1 , 5+i );
			if(pInfo != null){
				pInfo.partyorder=1+i;
			}
		}
	}
	/// <summary>
	/// Returns the players' foods ordered by player index, so indices 2, 0, 1 give the foods of
	/// index 0, 1, 2. Two players with the same index make Dictionary.Add throw.
	/// </summary>
	public List<string> GetPartyBaggageFood() {
		Dictionary<int,string> partyfood=new Dictionary<int, string>();
		Dictionary<PlayListKey,PlayerInfo> info=MultiPlayMng.instance.GetPlayerList();
		foreach( KeyValuePair<PlayListKey,PlayerInfo> pInfo in info ){
			partyfood.Add( pInfo.Value.index , pInfo.Value.food );
		}
		List<KeyValuePair<int,string>> list=new List<KeyValuePair<int,string>>(partyfood);
		list.Sort(CompareKeyValuePair);

		List<string> foods=new List<string>();
		foreach( KeyValuePair<int,string> map in list ){
			foods.Add( map.Value );
		}
		return foods;

	}
	private static int CompareKeyValuePair( KeyValuePair<int,string> x , KeyValuePair<int,string> y )
	{
		if(x.Key < y.Key)
		{
			return -1;
		}
		if(x.Key > y.Key)
		{
			return 1;
		}
		return 0;
	}
	#endregion
	#endregion

	/// @brief マルチから抜けるためのエラーコードを作成し、リトライが終了後に待機状態にする
	public void MultiErrorEnd(eMULTI_LEAVE_ERROR err) {
		// In the lobby the lobby and model scenes are hidden. Outside it, the force-end and kick
		// flags are set so no further room sync is sent.
		if(!bSyncuser){
			SubPartyMng.instance.m_isForceEndMulti=true;
			MultiPlayMng.instance.bKick=true;
		}

		if(bSyncuser){
			nguiMng.instance.DispOffScene<euiMultiLobby>();
			nguiMng.instance.DispOffScene<euiMultiModel>();
		}

		// ログ転送後はリトライ画面が残ってるかもしれないので消しておく
		euiMultiLobby multiLobby=nguiMng.instance.GetScene<euiMultiLobby>();

		// ロビーにいない時もあるから
		if(multiLobby != null){
			// リトライダイアログが残ってたら消しとく
			if(multiLobby.bDialog){
				if( !IsWaitingDialog() ){
					Earth.Dialog.DispOff();
				}
			}
			multiLobby.DispOffMemberView(true);
		}


		// エラーダイアログ表示待ちコルーチン

		if( m_WaitDispLeaveDialog != null ){
			// マルチから出て行くメッセージを表示して状態変更を待つことになったので
			// ここで既に　エラーコルーチンが起動することがある。(子機の場合)

			//------- 例外要因 1
			// 退出通知を受信できない親機アプリは、通知を受信したアプリのコルーチンを待つことになる
			// この場合、一定時間経過すると親機アプリは次の処理に移行してしまうかもしれない。

			//------- 例外要因 2
			// 子機のアプリで回線切断後に回線が復帰した場合。

			//-------------
			// なので、表示中の時はコルーチンの端折りを行わない。
			if( Earth.Dialog.IsDisp() ){
				return;
			}
		}

		// An earlier wait is replaced by one for the newest error, but only when no dialog is on
		// screen.
		StopWaitDispLeaveDialogCor();
		m_WaitDispLeaveDialog = WaitDispLeaveDialog(err);
		CoroutineMng.Start( m_WaitDispLeaveDialog );
	}
	/// <summary>
	/// Waits until no dialog or error is shown. If party 1 is in its after-mission state, the wait
	/// ends without a dialog. Otherwise it removes the retry label and shows the leave message for
	/// err. When the dialog closes, it returns to the party screen if the lobby phase is still on
	/// or the lobby scene exists.
	/// </summary>
	private IEnumerator WaitDispLeaveDialog(eMULTI_LEAVE_ERROR err) {
		// ダイアログ表示終了まで待つ
		while( Earth.Dialog.IsDisp() || Earth.Dialog.isError ) {
			yield return null;
		}

		// パーティ画面が遅延処理中であれば、マルチ終了を中断して、パーティ画面が閉じるのを待つ。
		SubParty mem=SubPartyMng.instance.Get( 1 );
		if( mem != null && mem.isAfterMission ){
			// m_WaitDispLeaveDialog 終了、勝手に終了してもよい
			// なんでかというと、終了したら終了が要因でこの処理が起動するはず。
			m_WaitDispLeaveDialog=null;
			yield break;
		}

		nguiMng.instance.EndScene<euiDialogLabel>();	// クエスト発注に入る時の「リトライ or キャンセル」とかのを消す

		// エラーダイアログの表示
		if( leaveError.Length < (int)err || (int)err < 0 ){
			err=eMULTI_LEAVE_ERROR.FIRST_PARTY_MEMBER_MAX;
		}
		Earth.Dialog.Disp( leaveError[(int)err] , eMsgKind.NORMAL, (bool yes)=>{
			if( bSyncuser ||
				nguiMng.instance.GetScene<euiMultiLobby>() != null )
			{
				euiSceneMng.instance.mode = eUISceneMode.Party;
			}
			m_WaitDispLeaveDialog = null;
		} );
	}

	// ダイアログ表示待ち中かどうか
	public bool IsWaitingDialog() {
		return m_WaitDispLeaveDialog != null;
	}

	// ダイアログ表示待ちコルーチンの停止
	private void StopWaitDispLeaveDialogCor() {
		if( m_WaitDispLeaveDialog != null ){
			CoroutineMng.Stop( m_WaitDispLeaveDialog );
			m_WaitDispLeaveDialog=null;
		}
	}
	/// <summary>
	/// Ends the session with the MEMBER_LOBBY leave message.
	/// </summary>
	private void RecvForceEndMulti(IDictionary res){
		MultiErrorEnd(eMULTI_LEAVE_ERROR.MEMBER_LOBBY);
	}
}
