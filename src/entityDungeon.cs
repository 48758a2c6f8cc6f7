/// <summary>
/// データベース データ
/// </summary>
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// ダンジョン用データストレージ
/// </summary>
public class entityDungeon
{
	public string		objectId;				// 地域ID
	public int			index;					// Index
	public string		caption;				// ミッション名
	public string		description;			// 詳細テキスト
	public eMISSION_TYPE type;					// 種別
	public string		routeObjectIdS;			// ルート開始の地域ID
	public string		routeObjectIdE;			// ルート終了の地域ID
	public string		vehicleId;				// 交通手段ID
	public int			vehicleMaterial;		// 交通手段素材
	public string		vehicleDBId;			// 交通手段データベースで使われるID
	public int			difficulty;				// 難易度
	public int			rank;					// 推奨ランク
	public int			stamina;				// スタミナ消費量
	public string		itemId;					// 必要アイテムId
	public int			itemCnt;				// 必要アイテム数
	public string		bg;						// 背景画像ID
	/// <summary>
	/// SetFromRaw always fills exactly two entries, from enemyId1/enemyNum1 and enemyId2/enemyNum2,
	/// even when those are empty.
	/// </summary>
	public List<entityIdVal>	enemy;			// エンカウントする敵グループの配列
	/// <summary>
	/// encounters, appearTypes, appearNodeIds and effectFilenames stay index-aligned with the first
	/// encounters.Count entries here; when a boss exists, one extra interval is appended after
	/// them.
	/// </summary>
	public List<int>	intervals;				// 出現位置（駆逐:時間(分), 採取・ダンジョン:出現位置0～ ）
	public List< eENEMY_APPEAR_TYPE > appearTypes;// エンカウントする敵の出現方法
	public List< int >	appearNodeIds;			// エンカウントする敵の出現位置
	public List< string > effectFilenames;		// エンカウントする敵の出現演出エフェクト
	public List<string>	encounters;				// エンカウントする敵
	public string		boss1;					// 取得ボスID１
	public string		boss2;					// 取得ボスID２
	public string		boss3;					// 取得ボスID３
	public byte			bossHp1;				// ボスHP１
	public byte			bossHp2;				// ボスHP２
	public byte			bossHp3;				// ボスHP３
	public byte			bossFinishKind;			// 取得方法
	public int			dropProb;				// ドロップ確率
	public string		dropGroupId;			// 設定グループID
	public int			rewardExp;				// 報酬Exp
	public List<byte>	firstBox;				// 初回報酬絵柄番号
	public List<string>	firstItemId;			// 初回報酬アイテムID
	public List<int>	firstItemNum;			// 初回報酬（件数）
	public List<byte>	replayBox;				// 再挑戦報酬絵柄番号
	public List<string>	replayItemId;			// 再挑戦報酬アイテムID
	public List<int>	replayItemNum;			// 再挑戦報酬（件数）
	public List<string>	missionTargets;			// ミッション目標文言
	public List<string>	targetRewardItemId;		// 目標到達報酬アイテムID
	public List<int>	targetRewardItemCnt;	// 目標到達報酬（件数）
	public string		targetCompleteItemId;	// ミッションコンプリート報酬アイテムID
	public int			targetCompleteItemCnt;	// ミッションコンプリート報酬（件数）
	public string		bgmMission;				// BGM（ミッション中）
	public string		bgmBattleEnemy;			// BGM（戦闘中敵）
	public string		bgmBattleBoss;			// BGM（戦闘中ボス）
	public string		bgmResult;				// BGM（クリア時）
	public byte			dailyMission;			// 毎日受注可能なミッションかどうか
	public byte			multiPlay;				// マルチプレイ可能かどうか
	public string		multiBonusGroupId;		// マルチプレイボーナスグループID
	// ユーザー所持情報
	public long			bossBattleDt;			// 対象BOSS出現時間
	public long			lastClearedDt;			// 最終クリア日時
	public int			clear_count;			// クリア累積回数
	public int			notice;					// 通知番号
	public List< int >	missionTargetsProgress;	// ミッション目標文言の進捗
	public bool			enable;					// 選択可能状態にする（データベースでは扱わない）
	public int 			necessary_time;			// クリアまでにかかる時間（データベースでは扱わない）

	// Prefab用
	public byte			battleCnt;				// クリアまでにかかった戦闘回数
	public byte			tuboCnt;				// クリアまでにかかった採取回数
	/// <summary>
	/// SetFromRaw sets this true when a boss id is present and does not set it false otherwise.
	/// </summary>
	public bool			isExistBoss;			// ボス戦があるか
	public bool			isBeBack;				// 訪問地マスターの帰還可能フラグ

	/// <summary>
	/// Rebuilds every list field from scratch, so calling it again replaces the earlier lists
	/// rather than appending to them. The fixed-length groups come out as four first-reward and
	/// four replay-reward entries, three mission-target and three target-reward entries, and
	/// GAMEDEFINE.MISSION_TARGET_NUM progress zeros.
	/// </summary>
	public void SetFromRaw( dungeon_mast_raw raw ) {
		objectId			= raw.objectId;
		index				= (int)raw.index;
		caption				= raw.caption;
		description			= raw.description;
		type				= (eMISSION_TYPE)(int)raw.type;
		routeObjectIdS		= raw.routeObjectIdS;
		routeObjectIdE		= raw.routeObjectIdE;
		vehicleId			= raw.vehicleId;
		vehicleMaterial		= (int)raw.vehicleMaterial;
		vehicleDBId			= raw.vehicleDBId;
		difficulty			= (int)raw.difficulty;
		rank				= (int)raw.rank;
		stamina				= (int)raw.stamina;
		itemId				= raw.itemId;
		itemCnt				= (int)raw.itemCnt;
		bg					= raw.bg;
		enemy 				= new List<entityIdVal>();
		enemy.Add( new entityIdVal( raw.enemyId1, (int)raw.enemyNum1 ) );
		enemy.Add( new entityIdVal( raw.enemyId2, (int)raw.enemyNum2 ) );
		intervals 			= new List<int>();
		encounters 			= new List<string>();
		appearTypes			= new List< eENEMY_APPEAR_TYPE >();
		appearNodeIds		= new List< int >();
		effectFilenames		= new List< string >();
		{
			// エンカウント情報は可変長なのでパース
			ParseEncounters( (int)raw.interval1, raw.encounter1, (eENEMY_APPEAR_TYPE)(int)raw.appearType1, (int)raw.appearNodeId1, raw.effectFilename1 );
			ParseEncounters( (int)raw.interval2, raw.encounter2, (eENEMY_APPEAR_TYPE)(int)raw.appearType2, (int)raw.appearNodeId2, raw.effectFilename2 );
			ParseEncounters( (int)raw.interval3, raw.encounter3, (eENEMY_APPEAR_TYPE)(int)raw.appearType3, (int)raw.appearNodeId3, raw.effectFilename3 );
			ParseEncounters( (int)raw.interval4, raw.encounter4, (eENEMY_APPEAR_TYPE)(int)raw.appearType4, (int)raw.appearNodeId4, raw.effectFilename4 );
			ParseEncounters( (int)raw.interval5, raw.encounter5, (eENEMY_APPEAR_TYPE)(int)raw.appearType5, (int)raw.appearNodeId5, raw.effectFilename5 );
			ParseEncounters( (int)raw.interval6, raw.encounter6, (eENEMY_APPEAR_TYPE)(int)raw.appearType6, (int)raw.appearNodeId6, raw.effectFilename6 );
			ParseEncounters( (int)raw.interval7, raw.encounter7, (eENEMY_APPEAR_TYPE)(int)raw.appearType7, (int)raw.appearNodeId7, raw.effectFilename7 );
			ParseEncounters( (int)raw.interval8, raw.encounter8, (eENEMY_APPEAR_TYPE)(int)raw.appearType8, (int)raw.appearNodeId8, raw.effectFilename8 );
			ParseEncounters( (int)raw.interval9, raw.encounter9, (eENEMY_APPEAR_TYPE)(int)raw.appearType9, (int)raw.appearNodeId9, raw.effectFilename9 );
			ParseEncounters( (int)raw.interval10, raw.encounter10, (eENEMY_APPEAR_TYPE)(int)raw.appearType10, (int)raw.appearNodeId10, raw.effectFilename10 );
		}
		boss1				= raw.boss1;
		boss2				= raw.boss2;
		boss3				= raw.boss3;
		// The boss fight counts as present if any one of the three boss ids is non-empty, and its
		// interval comes from interval11, after the ten encounter slots.
		if ( !string.IsNullOrEmpty( boss1 ) || !string.IsNullOrEmpty( boss2 ) || !string.IsNullOrEmpty( boss3 ) ) {
			// ボス戦を入れる
			int interval = (int)raw.interval11;
			// For Floor missions an interval11 of 0 becomes GAMEDEFINE.FLOOR_MARGIN; other types
			// keep interval11 unchanged, 0 included.
			if ( type == eMISSION_TYPE.Floor ) {
				interval = ( interval != 0 ) ? interval : GAMEDEFINE.FLOOR_MARGIN;
			}
			else {
				interval = ( interval != 0 ) ? interval : 0;
			}
			intervals.Add( interval );
			isExistBoss = true;
		}
		bossHp1				= (byte)raw.bossHp1;
		bossHp2				= (byte)raw.bossHp2;
		bossHp3				= (byte)raw.bossHp3;
		bossFinishKind		= (byte)raw.bossFinishKind;
		dropProb			= (int)raw.dropProb;
		dropGroupId			= raw.dropGroupId;
		rewardExp			= (int)raw.rewardExp;
		firstBox 			= new List < byte >();
		firstBox.Add( (byte)raw.firstBox1 );
		firstBox.Add( (byte)raw.firstBox2 );
		firstBox.Add( (byte)raw.firstBox3 );
		firstBox.Add( (byte)raw.firstBox4 );
		firstItemId			= new List < string >();
		firstItemId.Add( raw.firstItemId1 );
		firstItemId.Add( raw.firstItemId2 );
		firstItemId.Add( raw.firstItemId3 );
		firstItemId.Add( raw.firstItemId4 );
		firstItemNum		= new List < int >();
		firstItemNum.Add( (int)raw.firstItemNum1 );
		firstItemNum.Add( (int)raw.firstItemNum2 );
		firstItemNum.Add( (int)raw.firstItemNum3 );
		firstItemNum.Add( (int)raw.firstItemNum4 );
		replayBox			= new List < byte >();
		replayBox.Add( (byte)raw.replayBox1 );
		replayBox.Add( (byte)raw.replayBox2 );
		replayBox.Add( (byte)raw.replayBox3 );
		replayBox.Add( (byte)raw.replayBox4 );
		replayItemId		= new List < string >();
		replayItemId.Add( raw.replayItemId1 );
		replayItemId.Add( raw.replayItemId2 );
		replayItemId.Add( raw.replayItemId3 );
		replayItemId.Add( raw.replayItemId4 );
		replayItemNum		= new List < int >();
		replayItemNum.Add( (int)raw.replayItemNum1 );
		replayItemNum.Add( (int)raw.replayItemNum2 );
		replayItemNum.Add( (int)raw.replayItemNum3 );
		replayItemNum.Add( (int)raw.replayItemNum4 );
		missionTargets		= new List < string >();
		missionTargets.Add( raw.missionTarget1 );
		missionTargets.Add( raw.missionTarget2 );
		missionTargets.Add( raw.missionTarget3 );
		targetRewardItemId	= new List < string >();
		targetRewardItemId.Add( raw.targetRewardItemId1 );
		targetRewardItemId.Add( raw.targetRewardItemId2 );
		targetRewardItemId.Add( raw.targetRewardItemId3 );
		targetRewardItemCnt	= new List < int >();
		targetRewardItemCnt.Add( (int)raw.targetRewardItemCnt1 );
		targetRewardItemCnt.Add( (int)raw.targetRewardItemCnt2 );
		targetRewardItemCnt.Add( (int)raw.targetRewardItemCnt3 );
		targetCompleteItemId= raw.targetCompleteItemId;
		targetCompleteItemCnt= (int)raw.targetCompleteItemCnt;
		bgmMission			= raw.bgmMission;
		bgmBattleEnemy		= raw.bgmBattleEnemy;
		bgmBattleBoss		= raw.bgmBattleBoss;
		// Only a null bgmResult falls back to bgmMission; an empty string is kept.
		bgmResult			= ( raw.bgmResult != null )? raw.bgmResult : bgmMission;
		dailyMission		= (byte)raw.dailyMission;
		multiPlay			= (byte)raw.multiPlay;
		multiBonusGroupId	= raw.multiBonusGroupId;
		bossBattleDt		= 0;
		lastClearedDt		= 0;
		clear_count			= 0;
		notice				= 1;
		missionTargetsProgress = new List < int >();
		// Runs MISSION_TARGET_NUM times, from 1 to that value inclusive, adding one 0 per target;
		// AchievementFlag and CompleteFlag index into this list.
		for ( int i = 1; i <= GAMEDEFINE.MISSION_TARGET_NUM; ++i ) {
			missionTargetsProgress.Add( 0 );
		}
	}

	// 可変長なので引数で取る
	private void ParseEncounters( int interval, string encounter, eENEMY_APPEAR_TYPE appearType, int appearNodeId, string effectFilename ) {
		// All five lists grow together or not at all, which keeps them index-aligned.
		string encount = encounter;
		if ( !string.IsNullOrEmpty(encount) ) {
			intervals.Add( interval );
			appearTypes.Add( appearType );
			appearNodeIds.Add( appearNodeId );
			effectFilenames.Add( effectFilename );
			encounters.Add( encount );
		}
	}

	/// <summary>
	/// クローン作成
	/// </summary>
	public entityDungeon Clone()
	{
		// MemberwiseClone copies the fields one for one. Each list is then rebuilt so the clone
		// owns its own list objects, and adding or removing entries on one side leaves the other
		// alone.
		entityDungeon clone = (entityDungeon)base.MemberwiseClone();
		{
			clone.enemy = new List<entityIdVal>(clone.enemy);
			clone.intervals = new List<int>(clone.intervals);
			clone.encounters = new List<string>(clone.encounters);
			clone.firstBox = new List<byte>(clone.firstBox);
			clone.firstItemId = new List<string>(clone.firstItemId);
			clone.firstItemNum = new List<int>(clone.firstItemNum);
			clone.replayBox = new List<byte>(clone.replayBox);
			clone.replayItemId = new List<string>(clone.replayItemId);
			clone.replayItemNum = new List<int>(clone.replayItemNum);
			clone.missionTargets = new List<string>(clone.missionTargets);
			clone.targetRewardItemId = new List<string>(clone.targetRewardItemId);
			clone.targetRewardItemCnt = new List<int>( clone.targetRewardItemCnt);
			clone.missionTargetsProgress = new List<int>(clone.missionTargetsProgress);
			clone.appearTypes = new List< eENEMY_APPEAR_TYPE >( appearTypes );
			clone.appearNodeIds = new List< int >( appearNodeIds );
			clone.effectFilenames = new List< string >( effectFilenames );
		}
		return clone;
	}
	
	/// <summary>
	/// 総戦闘時間を取得
	/// </summary>
	public int GetTotalInterval()
	{
		// Includes the boss interval when one was appended: encounter intervals 5 and 10 plus a
		// boss interval of 3 give 18.
		int total = 0;
		foreach( int interval in intervals ) {
			total += interval;
		}
		return total;
	}

	public int	GetInterval( int pos ){
		// Out-of-range positions give 0, but a negative pos throws. An empty list makes
		// GetLastInterval return 0 without calling here.
		if( intervals.Count <= pos ){
			return 0;
		}
		return intervals[ pos ];
	}

	public int	GetLastInterval(){
		if( intervals.Count == 0 ){
			return 0;
		}
		// With a boss this is the boss interval; otherwise it is the last encounter's interval.
		return GetInterval( intervals.Count-1 );
	}
	
	/// <summary>
	/// 帰還可能フラグ更新
	/// </summary>
	public void UpdateBeBack()
	{
		// Reads only the first record that the display master returns for this objectId; a null
		// result clears the flag.
		List<entityObjDispMast> objDispMasts = SingletonMonoBehaviour<dbObjDispMast>.instance.GetWithinThePeriodId(objectId);
		if( objDispMasts == null ){
			// objDispが見つからなければ無条件で解除
			isBeBack = false;
			return;
		}
		isBeBack = ( objDispMasts[0].beBack == 1 );
	}

	/// <summary>
	/// 該当ダンジョンが期間内に挑戦可能かどうかを取得。
	/// </summary>
	public bool isCanChallengeWithinThePeriod
	{
		get {
			// True when no window is defined for this dungeon or the current time lies inside it;
			// isLimited is queried again on each evaluation.
			return ( !this.isLimited || ( this.isLimited && this.isWithinThePeriod ) );
		}
	}

	/// <summary>
	/// 該当ダンジョンに期間があるかどうかを取得。(データあるかどうか)
	/// </summary>
	public bool isLimited
	{
		get {
			// Asks dbDungeonDispMast by objectId and index on every access, since nothing is
			// cached here.
			return (SingletonMonoBehaviour<dbDungeonDispMast>.instance.IsLimited( objectId, index ));
		}
	}

	/// <summary>
	/// 該当ダンジョンが期間内かどうかを取得。(期間内かどうか)
	/// </summary>
	public bool isWithinThePeriod
	{
		get {
			if (!this.isLimited)
			{
				return false;
			}

			return (SingletonMonoBehaviour<dbDungeonDispMast>.instance.IsWithinThePeriod(objectId, index));
		}
	}

	/// <summary>
	/// クリアしているかどうかを取得
	/// </summary>
	public bool isCleared
	{
		get{
			return this.clear_count > 0;
		}
	}

	/// <summary>
	/// True only when every bit of the argument is set: with notice 5, IsNotice(4) is true and
	/// IsNotice(6) is false; IsNotice(0) is always true.
	/// </summary>
	public bool IsNotice( int notice ) {
		return ( (this.notice & notice) == notice );
	}

	/// <summary>
	/// Works on the same flag field as its neighbours: AddNotice sets the given bits, DelNotice
	/// clears only those bits, and ClrNotice clears them all.
	/// </summary>
	public void AddNotice( int notice ) {
		this.notice |= notice;
	}

	public void DelNotice( int notice ) {
		this.notice &= ~notice;
	}

	public void ClrNotice() {
		notice = 0;
	}

	/// <summary>
	/// Progress per target rises from 0 to 1 through AchievementFlag and to 2 through CompleteFlag.
	/// Each method only raises the value and returns true just when it changed it, so CompleteFlag
	/// on 0 jumps straight to 2.
	/// </summary>
	public bool AchievementFlag( int n ) {
		if ( missionTargetsProgress[n] < 1 ) {
			missionTargetsProgress[n] = 1;
			return true;
		}
		return false;
	}

	public bool CompleteFlag( int n ) {
		if ( missionTargetsProgress[n] < 2 ) {
			missionTargetsProgress[n] = 2;
			return true;
		}
		return false;
	}

	public string		GetUniqueId() {
		// Joins objectId and index with a line break, so objectId "a" with index 3 gives "a", a
		// newline, then "3".
		return objectId + "\n" + index;
	}

	/// <summary>
	/// フィールド上のミッションかどうか
	/// </summary>
	public bool IsFieldMission()
	{
		// Both route ends must be non-empty; one missing end is enough to return false.
		return ( !( string.IsNullOrEmpty( routeObjectIdS ) || string.IsNullOrEmpty( routeObjectIdE ) ) );
	}

	public nav.navNode	GetRouteNodeS() {
		// Resolves the region's route node id through dbObjMap and then the navigation node table;
		// a missing map entry gives null.
		objMap objMap = SingletonMonoBehaviour<dbObjMap>.instance.Get( routeObjectIdS );
		if ( objMap != null ) {
			return SingletonMonoBehaviour<navRouteMng>.instance.Node.Get( objMap.routenodeid );
		}
		return null;
	}

	public nav.navNode	GetRouteNodeE() {
		// Does the same lookup as GetRouteNodeS, but for the end region.
		objMap objMap = SingletonMonoBehaviour<dbObjMap>.instance.Get( routeObjectIdE );
		if ( objMap != null ) {
			return SingletonMonoBehaviour<navRouteMng>.instance.Node.Get( objMap.routenodeid );
		}
		return null;
	}

	/// <summary>
	/// 該当地域に帰還した際の挙動処理。
	/// </summary>
	public void BeBack() {
		// Marks every dungeon of the same objectId unselectable, then re-enables only the first
		// one in the returned list; a null list leaves them all as they were.
		List< entityDungeon > entityDungeons = SingletonMonoBehaviour<dbDungeon>.instance.Get( this.objectId, false );
		if ( entityDungeons == null ) {
			return;
		}

        int count = entityDungeons.Count;
        for ( int i = 0; i < count; ++i ) {
			entityDungeons[ i ].enable = false;
		}
		entityDungeons[ 0 ].enable = true;
	}

	/// <summary>
	/// 背景情報を取得
	/// </summary>
	public entityBG GetEntityBG()
		{
		return SingletonMonoBehaviour<dbBG>.instance.Get( this.bg );
	}

	/// <summary>
	/// 交通手段を取得
	/// </summary>
	public entityVehicle GetEntityVehicle(){
		return SingletonMonoBehaviour<dbVehicle>.instance.Get( this.vehicleDBId );
	}

	/// <summary>
	/// 交通手段の音源を取得
	/// </summary>
	public string GetVehicleBGMId(){
		// Returns null, never an empty string, when there is no vehicle or its BGM id is empty.
		entityVehicle vehicle = GetEntityVehicle();
		if( vehicle != null && !string.IsNullOrEmpty( vehicle.bgmSoundId ) ){
			return vehicle.bgmSoundId;
		}
		return null;
	}

	/// <summary>
	/// 拠点に表示する交通手段画像名を取得
	/// </summary>
	public string GetVehicleImage(){
		// Falls back to the walking vehicle's image, then to an empty string if that lookup also
		// fails.
		entityVehicle vehicle = GetEntityVehicle();
		if( vehicle != null ){
			return vehicle.vehicleImage;
		}
		// 交通手段が設定されていない場合は徒歩
		vehicle = SingletonMonoBehaviour<dbVehicle>.instance.Get( dbVehicle.walkVehicleId );
		if( vehicle != null ){
			return vehicle.vehicleImage;
		}
		return string.Empty;
	}

	/// <summary>
	/// 交通手段が設定されているか
	/// </summary>
	public bool IsVehicle()
	{
		// Looks the vehicle up by vehicleDBId, whereas IsVehicleShip inspects vehicleId.
		return ( GetEntityVehicle() != null );
	}

	/// <summary>
	/// 交通手段がShip系か
	/// </summary>
	public bool IsVehicleShip()
	{
		if( vehicleId == null ){
			return false;
		}
		// A case-insensitive substring test, so any vehicleId containing "ship" in any casing
		// matches.
		return vehicleId.ToLower().Contains( "ship" );
	}

	/// <summary>
	/// 交通手段での推奨輸送手段を取得
	/// </summary>
	public eTRANSPORT GetVehicleTransport()
	{
		entityVehicle vehicle = this.GetEntityVehicle();
		if( vehicle != null ){
			return vehicle.transport;
		}
		// Without a vehicle, the enum value 0 is returned.
		return (eTRANSPORT)0;
	}

	/// <summary>
	/// 日次設定のミッションが挑戦可能かどうか
	/// </summary>
	public bool IsChallenge()
	{
		// A daily mission reopens once 06:00 of today has passed since the last clear, or once 24
		// hours have gone by since it.
		if( dailyMission == 0 ){
			// 日次設定でないミッションは何回でもクリア可能
			return true;
		}

		DateTime last = EarthUtil.FromUnixTime( this.lastClearedDt );
		DateTime now = EarthUtil.NowDateTime();
		// The reset instant is 06:00 on now's calendar day. A clear at 05:00 checked at 07:00 the
		// same day passes the first test. A clear yesterday at 10:00 checked today at 05:00 fails
		// it, because the reset is still ahead, and also fails the 24-hour test with only 19 hours
		// elapsed.
		DateTime reset = new DateTime(now.Year, now.Month, now.Day, 6, 0, 0);
		if( last < reset && reset < now ){
			// 指定日時のリセットを跨いでいる
			return true;
		}

		TimeSpan delta = now - last;
		if( delta >= TimeSpan.FromHours(24) ){
			// 現在時刻よりも24時間以前だったので受注可能
			return true;
		}

		return false;
	}

	/// <summary>
	/// オープニングクエストかどうか
	/// </summary>
	public bool IsOpeningMission()
	{
		// Matches one fixed pair of objectId and index; any other index of that objectId returns
		// false.
		return string.Equals( objectId, "user_own_party1" ) && index == 13;
	}
}
