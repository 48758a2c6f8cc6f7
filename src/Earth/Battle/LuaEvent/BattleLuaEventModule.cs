/*
 * Gives other code a static entry point to the battle check component. Module.Enable attaches
 * BattleLuaEventCheckModule to the scene object named System, or to a newly created __system
 * object, and Module.Disable destroys that component again. Every other class here is a thin
 * wrapper that forwards to the component's singleton instance, so each acts on whatever instance
 * Enable attached. The wrappers group the calls by topic: pending action callbacks, skill list and
 * skill button touch locks, script flow flags, script call switches, goal member snapshots,
 * runtime IDs and skill coefficients.
 */
using UnityEngine;
using System;

namespace Earth.Battle.LuaEvent {
public static class Module {
	private const string AutoAttachObjectName = "System";
	/// <summary>
	/// The lookup name and the fallback name differ, so Disable has to search for both.
	/// </summary>
	private const string AutoCreateObjectName = "__system";

	public static void Enable() {
		//オブジェクト生成.
		GameObject system = GameObject.Find(AutoAttachObjectName);
		if( system == null ) {
			//もし見つからなかったら自動生成します.
			system = new GameObject( AutoCreateObjectName );
		}
		//コンポーネント初期化.
		system.AddMissingComponent<BattleLuaEventCheckModule>();
		// Passes the current global animation speed to BattleVariables.SetFloat under key 0 each
		// time the module is enabled.
		BattleVariables.SetFloat( 0, AnimationUtil.globalSpeed );
	}

	public static void Disable() {
		//オブジェクト取得.
		GameObject system = GameObject.Find(AutoAttachObjectName);
		if( system == null ) {
			//もし見つからなかったら自動生成したオブジェクトから探します.
			system = GameObject.Find(AutoCreateObjectName);
		}
		// Neither object exists, so there is no component to remove.
		if( system == null ){
			//システムオブジェクトが見つからなかったらこの時点でreturn
			return;
		}

		// Only the component is destroyed; the host object, including an auto-created __system
		// one, stays in the scene.
		MonoBehaviour.Destroy( system.GetComponent<BattleLuaEventCheckModule>() );
	}

}

public static class ActionOrderCheck {
	//指定アクション順インデックスにコールバックの待機要求
	public static void Add( int partyOrder ){
		// The party order is converted with the same Index.GetIndex call that IsEnd uses, so both
		// address the same entry; Remove takes an already converted index.
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.AddCheckAction(
			Index.GetIndex( partyOrder, false )
		);
	}

	//指定アクションインデックスのコールバック待機解除
	public static void Remove( eBATTLE_INDEX index ){
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.RemoveCheckAction( index );
	}

	//指定アクション順インデックスのコールバックが完了しているか
	public static bool IsEnd( int partyOrder ){
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsCheckEndOfAction(
			Index.GetIndex( partyOrder, false )
		);
	}

	//全てのコールバック待機解除
	public static void Clear(){
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.ClearCheckList();
	}
}

public static class SkillListControl {
	//スキルリストタッチ制限設定
	public static void SetTouchEnable( bool flag ) {
		// Without indexes this forwards an empty exception array. Passing true clears the
		// exceptions, and passing false keeps earlier ones in place.
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.SetTouchSkillListFlag( flag:flag );
	}
	
	//スキルリストタッチ制限付き設定
	public static void SetTouchEnable( bool flag, params eBATTLE_INDEX[] validIndexes ) {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.SetTouchSkillListFlag( flag:flag, validIndexes:validIndexes );
	}

	//スキルリストタッチ有効リストのクリア
	public static void ClearTouchValidList() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.ClearTouchValidSkillList();
	}

	//スキルリストタッチが可能かどうか
	public static bool IsTouchEnable() {
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsCanTouchSkillList();
	}

	//指定インデックスでスキルリストへのタッチが可能かどうか
	public static bool IsTouchEnable( eBATTLE_INDEX index ) {
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsCanTouchSkillList( index );
	}
}

public static class SkillButtonControl {
	//スキルボタンタッチ制限付き設定
	public static void SetTouchEnable( bool flag, params eBATTLE_INDEX[] validIndexes ) {
		// Only the params form exists here; calling it with no indexes passes an empty array,
		// which behaves like the single-argument form on the module.
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.SetTouchSkillButtonFlag( flag:flag, validIndexes:validIndexes );
	}

	//スキルボタンタッチ有効リストのクリア
	public static void ClearTouchValidList() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.ClearTouchValidSkillButtonUser();
	}

	//指定インデックスでスキルボタンへのタッチが可能かどうか
	public static bool IsTouchEnable( eBATTLE_INDEX index ) {
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsCanTouchSkillButton( index );
	}
}

public static class FlowControl {
	//スクリプト待機フラグの設定
	public static void SetWaitScriptFlag( bool bTrue ) {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.SetWaitScriptFlag( bTrue );
	}

	//スクリプト待機フラグの取得
	public static bool ScriptIsRunning() {
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsWaitForScript();
	}

	//戦闘開始時の子パーティ全ゲージ演出フラグ設定
	public static void SetPlayAllGaugeEnable( bool flag ) {
		// Both gauge calls act only on the player sub-party and do nothing when it is absent.
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.HackSetSubPartyPlayAllGaugeEnable( flag );
	}
	//戦闘開始時の子パーティ全ゲージ演出
	public static void SubPartyPlayAllGauge() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.HackSubPartyPlayAllGauge();
	}
}

public static class CallScript {

	//戦闘開始イベント呼び出し制限機能 ON
	public static void EnableBattleStart() {
		// All three switches start enabled in the module. These calls only set the stored flags,
		// which the matching Is methods read back.
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.EnableBattleStartCallScript();
	}
	
	//戦闘開始イベント呼び出し制限機能 OFF
	public static void DisableBattleStart() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.DisableBattleStartCallScript();
	}

	//戦闘開始イベント呼び出し制限機能 チェック
	public static bool IsEnableBattleStart() {
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsEnableBattleStartCallScript();
	}

	//戦闘終了イベント呼び出し制限機能 ON
	public static void EnableBattleEnd() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.EnableBattleEndCallScript();
	}
	
	//戦闘終了イベント呼び出し制限機能 OFF
	public static void DisableBattleEnd() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.DisableBattleEndCallScript();
	}

	//戦闘終了イベント呼び出し制限機能 チェック
	public static bool IsEnableBattleEnd() {
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsEnableBattleEndCallScript();
	}


	//ミッション終了イベント呼び出し制限機能 ON
	public static void EnableMissionEnd() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.EnableMissionEndCallScript();
	}
	
	//ミッション終了イベント呼び出し制限機能 OFF
	public static void DisableMissionEnd() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.DisableMissionEndCallScript();
	}

	//ミッション終了イベント呼び出し制限機能 チェック
	public static bool IsEnableMissionEnd() {
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsEnableMissionEndCallScript();
	}
}

public static class GoalMemberInfo {
	public static bool IsAlive( int order ) {
		// Returns false until Setup has taken a snapshot; orders are one-based.
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsAliveGoalMember( order );
	}
	public static bool IsOnline( int order ) {
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.IsOnlineGoalMember( order );
	}
	/// <summary>
	/// The snapshot is not refreshed on its own, so later deaths or disconnects are not reflected
	/// until Setup runs again.
	/// </summary>
	public static void Setup() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.SetupGoalMemberInfo();
	}
}

public static class MissionRuntimeUniqueId {
#region API
	public static long GetNext(){
		// IDs count down from -1 and start over only with a new module component.
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.NextMissionRuntimeUniqueId();
	}
#endregion //API
}

public static class SkillCoeffient{
#region Constants
	/// <summary>
	/// Matches the ten slots the module loads: 0-3 weapon, 4-7 job, 8 protector and 9 cool time.
	/// </summary>
	public const int MaxIndex = 10;
	private const int WeaponSkillIdxStart=0;
	private const int  JobSkillIdxStart  =4;
	private const int    ProtectorSkillIndex = 8;
	private const int    CoolTimeIndex = 9;
#endregion //Constants

#region API
	/// <summary>
	/// Categories are treated as one-based: value 1 reads slot 0 and value 4 reads slot 3. Value 0
	/// gives -1 and so returns 0.
	/// </summary>
	public static float GetWeaponSkill( eBATTLE_SKILL_CATEGORY category ){
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance
			.SkillCoeffientGetValue( WeaponSkillIdxStart + ((int)category)-1 );
	}

	/// <summary>
	/// Same one-based mapping shifted by 4: category value 1 reads slot 4 and value 4 reads slot 7.
	/// </summary>
	public static float GetJobSkill( eBATTLE_SKILL_CATEGORY category ){
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance
			.SkillCoeffientGetValue( JobSkillIdxStart + ((int)category)-1 );
	}

	public static float GetProtecterSkill(){
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance
			.SkillCoeffientGetValue( ProtectorSkillIndex );
	}

	public static float GetCoolTime(){
		return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance
			.SkillCoeffientGetValue( CoolTimeIndex );
	}

	/// <summary>
	/// Sets the cached table to null so the next read reloads all ten values.
	/// </summary>
	public static void ResetSkillCoeffient() {
		SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.ResetSkillCoeffient();
	}
#endregion //API
}

} // namespace Earth.Battle.LuaEvent
