/*
 * Holds battle-wide control state as one singleton component that other code sets and queries. It
 * tracks battle indexes whose action callbacks are still pending. It holds touch locks, with
 * per-index exceptions, for the skill list and the skill buttons, plus a script-wait flag and
 * on/off switches for battle start, battle end and mission end script calls. It also snapshots
 * which player party members are alive and online, hands out decreasing negative runtime IDs, and
 * loads ten skill coefficients lazily on first read. The static classes in Earth.Battle.LuaEvent
 * reach all of this through SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Earth;

public class BattleLuaEventCheckModule : SingletonMonoBehaviour<BattleLuaEventCheckModule>{
	//コールバック完了チェック対象の敵リスト
	List<eBATTLE_INDEX> waitActionCheckList;
	
	//スクロール制限フラグ
	bool canTouchSkillList = true;
	/// <summary>
	/// Indexes that may still touch the skill list while canTouchSkillList is false. Entries only
	/// accumulate while the flag is set false, and they are emptied by passing true or by
	/// ClearTouchValidSkillList.
	/// </summary>
	List<eBATTLE_INDEX> validTouchSkillList = new List<eBATTLE_INDEX>();
	
	//スキルボタン制限フラグ
	bool canTouchSkillButton = true;
	List<eBATTLE_INDEX> validTouchSkillButtonUserList = new List<eBATTLE_INDEX>();

	//スクリプト待機フラグ
	bool waitForScript;
	
	//戦闘開始イベント呼び出し制限フラグ
	bool enableBattleStartCall = true;
	//戦闘終了イベント呼び出し制限フラグ
	bool enableBattleEndCall = true;
	//ミッション終了イベント呼び出し制限フラグ
	bool enableMissionEndCall = true;

	//SetBattleState で使用する配列.
	public BitArray battleStates = new BitArray( 6 );
	public Dictionary<int,int> battleIntVariables = new Dictionary<int,int>();
	public Dictionary<int,float> battleFloatVariables = new Dictionary<int,float>();

	//指定インデックスを待機対象に設定
	public void AddCheckAction( eBATTLE_INDEX index ){
		if( waitActionCheckList == null ){
			waitActionCheckList = new List<eBATTLE_INDEX>();
		}
		// Duplicates are kept, so an index added twice needs two RemoveCheckAction calls before
		// IsCheckEndOfAction reports it finished.
		waitActionCheckList.Add( index );
	}

	//待機対象リストから削除
	public void RemoveCheckAction( eBATTLE_INDEX index ){
		if( waitActionCheckList == null ){
			return;
		}
		waitActionCheckList.Remove( index );
		// Setting the empty list back to null lets IsCheckEndOfAction take its early return of
		// true.
		if( waitActionCheckList.Count == 0 )waitActionCheckList =null;
	}

	//指定インデックスが待機対象かどうか取得
	public bool IsCheckEndOfAction( eBATTLE_INDEX index ){
		// No list means nothing is pending, so every index counts as finished.
		if( waitActionCheckList == null )return true;
		return !waitActionCheckList.Contains( index );
	}

	//モジュール終了時処理
	public void ClearCheckList(){
		if( waitActionCheckList == null ){
			return;
		}
		waitActionCheckList.Clear();
		waitActionCheckList =null;
	}
	
	//----------------------------------------------------------
	// スキルリストへの制限チェック
	//----------------------------------------------------------
	
	//スキルリストへのタッチ制限を設定
	public void SetTouchSkillListFlag( bool flag ){
		SetTouchSkillListFlag( flag, new eBATTLE_INDEX[]{});
	}
	public void SetTouchSkillListFlag( bool flag, params eBATTLE_INDEX[] validIndexes ){
		canTouchSkillList = flag;
		//リスト制限チェックを解除した場合はリストを空にする
		if( flag ){
			validTouchSkillList.Clear();
		//指定インデックスからのタッチのみ有効
		}else{
			// The indexes are appended without clearing, so exceptions from earlier calls stay:
			// false with A and then false with B leaves both A and B able to touch until true is
			// passed or the list is cleared.
			if( validIndexes.Length > 0 ){
				for( int i=0; i<validIndexes.Length; i++ ){
					validTouchSkillList.Add( validIndexes[i] );
				}
			}
		}
	}

	//スキルリストへのタッチ制限リストを空にする
	public void ClearTouchValidSkillList(){
		validTouchSkillList.Clear();
	}

	//スキルリストへのタッチが有効かどうか取得
	public bool IsCanTouchSkillList(){
		return canTouchSkillList;
	}

	//指定インデックスでスキルリストへのタッチが有効かどうか取得
	public bool IsCanTouchSkillList( eBATTLE_INDEX index ){
		// An index in the exception list may touch even while the list is locked; for any other
		// index the global flag decides.
		if( validTouchSkillList.Contains( index ) ){
			return true;
		}
		return canTouchSkillList;
	}
	//----------------------------------------------------------

	
	//----------------------------------------------------------
	// スキルボタンへの制限チェック
	//----------------------------------------------------------
	
	//スキルボタンへのタッチ制限を設定
	public void SetTouchSkillButtonFlag( bool flag ){
		SetTouchSkillButtonFlag( flag, new eBATTLE_INDEX[]{});
	}
	public void SetTouchSkillButtonFlag( bool flag, params eBATTLE_INDEX[] validIndexes ){
		canTouchSkillButton = flag;
		//リスト制限チェックを解除した場合はリストを空にする
		if( flag ){
			validTouchSkillButtonUserList.Clear();
		//指定インデックスからのタッチのみ有効
		}else{
			// Same append-without-clearing rule as the skill list exceptions above.
			if( validIndexes.Length > 0 ){
				for( int i=0; i<validIndexes.Length; i++ ){
					validTouchSkillButtonUserList.Add( validIndexes[i] );
				}
			}
		}
	}

	//スキルボタンへのタッチ制限リストを空にする
	public void ClearTouchValidSkillButtonUser(){
		validTouchSkillButtonUserList.Clear();
	}

	//スキルボタンへのタッチが有効かどうか取得
	public bool IsCanTouchSkillButton(){
		return canTouchSkillButton;
	}

	//指定インデックスでスキルボタンへのタッチが有効かどうか取得
	public bool IsCanTouchSkillButton( eBATTLE_INDEX index ){
		// A listed user overrides a locked button; everyone else follows canTouchSkillButton.
		if( validTouchSkillButtonUserList.Contains( index ) ){
			return true;
		}
		return canTouchSkillButton;
	}
	//----------------------------------------------------------


	//戦闘スクリプト呼び出し中フラグを設定
	public void SetWaitScriptFlag( bool bTrue ){
		waitForScript =bTrue;
	}

	//戦闘スクリプト呼び出し中フラグを取得
	public bool IsWaitForScript(){
		return waitForScript;
	}
	
	//戦闘開始時ゲージ演出強制発生処理
	public void HackSubPartyPlayAllGauge(){
		//プレイヤー側のキャラステータスUIでのみ機能させる
		SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get( partyNum:1 );
		// Only the player side, party number 1, is driven; if that party is missing the call does
		// nothing.
		if( subParty != null ){
			subParty.PlayAllGaugeImpl();
		}
	}
	
	//戦闘開始時ゲージ演出強制発生処理フラグ設定
	public void HackSetSubPartyPlayAllGaugeEnable( bool flag ){
		//プレイヤー側のキャラステータスUIでのみ機能させる
		SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get( partyNum:1 );
		if( subParty != null ){
			subParty.SetPlayAllGaugeEnable( flag );
		}
	}

	//戦闘開始イベント呼び出し制限機能 ON
	public void EnableBattleStartCallScript(){
		enableBattleStartCall =true;
	}
	//戦闘開始イベント呼び出し制限機能 OFF
	public void DisableBattleStartCallScript(){
		enableBattleStartCall =false;
	}

	//戦闘終了イベント呼び出し制限機能 ON
	public void EnableBattleEndCallScript(){
		enableBattleEndCall =true;
	}
	//戦闘終了イベント呼び出し制限機能 OFF
	public void DisableBattleEndCallScript(){
		enableBattleEndCall =false;
	}

	//ミッション終了イベント呼び出し制限機能 ON
	public void EnableMissionEndCallScript(){
		enableMissionEndCall =true;
	}
	//ミッション終了イベント呼び出し制限機能 OFF
	public void DisableMissionEndCallScript(){
		enableMissionEndCall =false;
	}

	//戦闘開始イベント呼び出し制限機能 チェック
	public bool IsEnableBattleStartCallScript(){
		return enableBattleStartCall;
	}
	//戦闘終了イベント呼び出し制限機能 チェック
	public bool IsEnableBattleEndCallScript(){
		return enableBattleEndCall;
	}
	//ミッション終了イベント呼び出し制限機能 チェック
	public bool IsEnableMissionEndCallScript(){
		return enableMissionEndCall;
	}

	List<bool> goalMemberAliveList;
	List<bool> goalMemberOnlineList;
	public void SetupGoalMemberInfo(){
		goalMemberAliveList  = new List<bool>();
		goalMemberOnlineList = new List<bool>();

		var playerSubParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get( partyNum: 1 );
		// One entry is stored per member order from 1 to PARTY_MEMBER_MAX at position order minus
		// one, so after setup both lists hold PARTY_MEMBER_MAX entries.
		for( int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++ ) {
			var member = (playerSubParty != null) ? playerSubParty.GetMember( i ) : null;
			// A missing party or missing member counts as not alive.
			goalMemberAliveList.Add( (member != null) ? !member.IsDead() : false );

			// The online lookup takes a zero-based slot, hence i - 1.
			bool isOnline = Earth.Battle.Multi.GetPlayerOnline( i - 1 );
			goalMemberOnlineList.Add( isOnline );
		}
	}
	
	public bool IsAliveGoalMember( int order ) {
		if( goalMemberAliveList == null ) {
			return false;
		}

		// Orders are one-based: order 1 reads entry 0. Order 0, an order past the list, or a call
		// before SetupGoalMemberInfo all yield false.
		int idx = order - 1;
		if (idx < 0 || idx >= goalMemberAliveList.Count ) {
			return false;
		}

		return goalMemberAliveList[ idx ];
	}
	public bool IsOnlineGoalMember( int order ) {
		if( goalMemberAliveList == null ) {
			return false;
		}

		int idx = order - 1;
		if (idx < 0 || idx >= goalMemberOnlineList.Count ) {
			return false;
		}

		return goalMemberOnlineList[ idx ];
	}

#region 一意ID生成
	long missionRuntimeUniqueId=0;	//ミッション実行用ユニークID
	public long NextMissionRuntimeUniqueId(){
		// The counter starts at 0, so the first call returns -1, the next -2, and so on for the
		// life of this component.
		missionRuntimeUniqueId --;	//ミッション実行ユニークIDは負値を使用する
		return missionRuntimeUniqueId;
	}
#endregion //一意ID生成

#region スキル係数
	float[] skillCoefficients;
	
	public float SkillCoeffientGetValue( int type ){
		// Only slots 0 to 9 exist; any other type returns 0 without loading the table.
		if( type<0 || type >= 10 ){
			return 0;
		}
		// All ten values load on first use; later reads use the cached array until
		// ResetSkillCoeffient sets it to null.
		SetupSkillCoeffient();
		return skillCoefficients[type];
	}

	public void ResetSkillCoeffient() {
		skillCoefficients = null;
	}

	void SetupSkillCoeffient(){
		if( skillCoefficients != null ){
			return;
		}
		skillCoefficients = new float[10]; //0-9
		
		StringBuilder[] param = new StringBuilder[10];
		string[] syllabus1 ={"WSKLEFF_","JSKLEFF_"};			//武器・ジョブ
		string[] syllabus2 ={"ATK","SUP","MATK","MSUP"};	//物攻・物防・魔攻・魔防
		string[] syllabus3 ={"PSKL_EFFECT","SKL_COOLTIME"};	//プロテクター効果・クールタイム
		int l2 = syllabus2.Length;
		// Builds the ten variable names. Slots 0-3 are WSKLEFF_ATK, WSKLEFF_SUP, WSKLEFF_MATK and
		// WSKLEFF_MSUP, and slots 4-7 use the same suffixes after JSKLEFF_. Slot 8 is PSKL_EFFECT
		// and slot 9 is SKL_COOLTIME.
		for( int i=0; i<l2; i++ ){
			param[i]    = new StringBuilder( syllabus1[0] ).Append( syllabus2[i] );
			param[i+l2] = new StringBuilder( syllabus1[1] ).Append( syllabus2[i] );
		}
		for( int i=0; i<syllabus3.Length; i++ ){
			param[i+l2*2] = new StringBuilder( syllabus3[i] );
		}
		for( int i=0; i<10; i++ ){
			if( param[i]==null ){
				continue;
			}
			// Each name is read through Earth.Variable.Float and narrowed to float.
			skillCoefficients[i] = (float)Earth.Variable.Float( param[i].ToString() );
		}
	}
#endregion //スキル係数
}
