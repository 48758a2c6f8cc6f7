/*
 * Forwards each exchange call by method name to code loaded behind the DynamicScriptMng singleton,
 * chosen by ASM_NO.SUBCONNECT_EXCHANGE. Init hands over the receive handlers and the callbacks for
 * building, filling and sending messages, seeding random numbers and reading the Unix time, so the
 * actual sending and receiving run through delegates the caller owns. Incoming data enters through
 * cbMultiReceive, and the MultiSend methods push actor, skill, orb, gauge, HP and turn values
 * outward. The static Call never receives this instance, so the object passes none of its own
 * state along, and any required call order is set by the invoked code.
 */
using System;
using System.Collections;

public class SubConnectExchange {
	// ビジーフラグON時刻
	private float busyTime;

	public SubConnectExchange()
	{
	}

	/// <summary>
	/// Resolves the singleton on every call and passes methodName with args; value-type arguments
	/// are boxed into the array, and the invoked method's return comes back as object for the
	/// caller to cast.
	/// </summary>
	private static object Call(string methodName, params object[] args) {
		return SingletonMonoBehaviour<DynamicScriptMng>.instance.InvokeMethod(DynamicScriptMng.ASM_NO.SUBCONNECT_EXCHANGE, methodName, args);
	}

	//---------------------------------------------------------------------
	//! 初期化
	//---------------------------------------------------------------------
	public void Init(
		Action<IDictionary>[] receiveActArray,
		Func<bool> IsParent,
		Func<string, Action<string>, string> CreateProtocol,
		Action<string, string, object> AddParam,
		Action<bool> SendMsg,
		Func<int, int> RandSeed,
		Func<long> NowUnixTime,
		Action<string> CompleteMsg
	)
	{
		// The eight delegates reach the invoked Init only by position in the argument array, so
		// reordering these parameters without matching the invoked side would hand each callback
		// to the wrong slot.
		Call("Init", receiveActArray, IsParent, CreateProtocol, AddParam, SendMsg, RandSeed, NowUnixTime, CompleteMsg);
	}

	//---------------------------------------------------------------------
	//! クリア
	//---------------------------------------------------------------------
	public void Clear()
	{
		// A null literal for a params object[] parameter is passed as a null array, not as an
		// array holding one null, so the invoked side receives args itself as null.
		Call("Clear", null);
	}

	//---------------------------------------------------------------------
	//! ビジー？
	//---------------------------------------------------------------------
	public bool IsBusy() { return (bool)Call("IsBusy", null); }

	/// <summary>
	/// The cast unboxes the returned object, so it works only for a boxed float; a returned null or
	/// boxed double throws, the same rule the bool cast in IsBusy follows.
	/// </summary>
	public float GetBusyTime() { return (float)Call("GetBusyTime", null); }

	//---------------------------------------------------------------------
	//! 受け口
	//---------------------------------------------------------------------
	public void cbMultiReceive( IDictionary data )
	{
		// Entry point for incoming data; the dictionary is forwarded without inspection, so all
		// parsing happens in the invoked code.
		Call("cbMultiReceive", data);
	}

	//
	// 送信
	//
	//------------------------------------------
	//! 標準通信
	//------------------------------------------
	public void MultiSendDefAct( int actkind, object sendData )
	{
		// sendData travels as an untyped object; nothing here checks that its shape matches what
		// the invoked MultiSendDefAct expects.
		Call("MultiSendDefAct", actkind, sendData);
	}

	//------------------------------------------
	//! 標準通信受け取り
	//------------------------------------------
	public void GetRecvData( IDictionary res, object recData, Func<int, Enum> ConToBtlIndex )
	{
		// Returns nothing, so results can only come back through objects that res and recData
		// refer to; ConToBtlIndex lets the invoked code map an int to a caller-chosen Enum value.
		Call("GetRecvData", res, recData, ConToBtlIndex);
	}

	//------------------------------------------
	//! 送信(スキル)
	//------------------------------------------
	public void MultiSendUseSkill( int actkind, int user, string id, int level, int target )
	{
		// The skill goes out as a string id plus level, with user and target as ints, all boxed
		// into the argument array.
		Call("MultiSendUseSkill", actkind, user, id, level, target);
	}

	//------------------------------------------
	//! 送信(オーブ)
	//------------------------------------------
	public void MultiSendUseOrb( int actkind, string userCode, object sendData )
	{
		Call("MultiSendUseOrb", actkind, userCode, sendData);
	}

	//------------------------------------------
	//! 送信(オーブコマンド)
	//------------------------------------------
	public void MultiSendOrbCommand( int actkind, object sendData )
	{
		Call("MultiSendOrbCommand", actkind, sendData);
	}

	//------------------------------------------
	//! 送信(オーブキャンセル)
	//------------------------------------------
	public void MultiSendOrbCancel( int target, string skill )
	{
		// Unlike the other orb sends, this takes no actkind, only a target and a skill string.
		Call("MultiSendOrbCancel", target, skill);
	}

	//------------------------------------------
	//! ターゲット中送信
	//------------------------------------------
	public void MultiSendTarget(int actor, bool isTargetting, int targetOrder)
	{
		Call("MultiSendTarget", actor, isTargetting, targetOrder);
	}

	//------------------------------------------
	//! オーブポジ送信
	//------------------------------------------
	public void MultiSendMoveOrb(int actor, long orbIdx)
	{
		// orbIdx is boxed as a long, so the invoked method receives a long even when the caller's
		// value would fit in an int.
		Call("MultiSendMoveOrb", actor, orbIdx);
	}

	//------------------------------------------
	//! ゲージ同期
	//------------------------------------------
	public void SendOrbGauge(int actor, string gaugeList)
	{
		// The gauge data travels as a single string; any list format inside it is defined by the
		// invoked code, as with hpList in MultiSendSyncHp.
		Call("SendOrbGauge", actor, gaugeList);
	}

	//------------------------------------------
	//! 2倍速通信
	//------------------------------------------
	public void MultiSendSpeedFlag(bool flag)
	{
		Call("MultiSendSpeedFlag", flag);
	}

	//------------------------------------------
	//! 送信(シーンフラグ)
	//------------------------------------------
	public void MultiSendSceneFlag( Enum cmd )
	{
		// Typed as Enum, so a value of any enum type is accepted and forwarded boxed without
		// checking which enum it belongs to.
		Call("MultiSendSceneFlag", cmd);
	}

	//------------------------------------------
	//! Hp同期
	//------------------------------------------
	public void MultiSendSyncHp(string hpList)
	{
		Call("MultiSendSyncHp", hpList);
	}

	//------------------------------------------
	//! ターンチェンジ通信
	//------------------------------------------
	public void MultiSendTurnChange(int flag, int turnCount, int turnCt, int bossTurnCt)
	{
		// All four values share the int type, so swapping two arguments at a call site compiles
		// and sends the wrong numbers.
		Call("MultiSendTurnChange", flag, turnCount, turnCt, bossTurnCt);
	}

	//------------------------------------------
	//! 敵オーブコマンド通信
	//------------------------------------------
	public void MultiSendOrbEnemy(int actor, string skillId, float recast)
	{
		Call("MultiSendOrbEnemy", actor, skillId, recast);
	}

	//------------------------------------------
	//! オーバーキル通信
	//------------------------------------------
	public void MultiSendOverKill(int flag)
	{
		// flag is an int here, unlike the bool flag in MultiSendSpeedFlag.
		Call("MultiSendOverKill", flag);
	}
}
