/*
 * Holds the battle manager's mode and flag enums and a private helper that writes status-effect
 * entries to the battle log. StatusCountLogger needs battleMng, request, timespan and speed set
 * before LogCountedStatus runs, and each call moves timespan forward so that later entries get
 * later timestamps.
 */
using UnityEngine;
using System;

public partial class svBattleMng : SingletonMonoBehaviour<svBattleMng> {
	public enum eBATTLE_EXCEC_MODE : int {
		INIT = 0,
		APPEAR,
		PHASESELECT,
		ORDER,
		EXCEC,
		LOSE,
		WIN,
		RESUME,
	}

	public enum eBattleScriptFlag : int
	{
		NoMiss = 0,
		NoFastAttack,
		NoCritical,
		NoDead,	// 死亡しない
		StopTreasur, // 宝を取るの禁止
		/// <summary>
		/// Num comes after the five flags, so its value is 5.
		/// </summary>
		Num,// 個数
	}

	private enum eEventTiming : int {
		START = 0,
		DEAD,
		FIRST,
	}

	private sealed partial class StatusCountLogger {
		internal svBattleMng battleMng;
		internal paramRequestBattle request;
		internal TimeSpan timespan;
		internal float speed;

		/// <summary>
		/// Logs one EffectiveStatus entry for stAdd at the current timespan, with battleMng.own as
		/// both actor and target, then advances timespan.
		/// </summary>
		internal void LogCountedStatus(StatusAddition stAdd, int p_kind) {
			// Row 1 of statusMsg holds enemy-side text and row 0 holds ally-side text.
			int row = battleMng.own.isEnemy ? 1 : 0;
			string statusMessage = null;
			// A p_kind of 0 reads column 3; any other value reads column 2.
			if (p_kind == 0) {
				statusMessage = SingletonMonoBehaviour<dbStatusChange>.instance.Get(stAdd.id).statusMsg[row, 3];
			}
			else {
				statusMessage = SingletonMonoBehaviour<dbStatusChange>.instance.Get(stAdd.id).statusMsg[row, 2];
			}

			if (!string.IsNullOrEmpty(statusMessage)) {
				int turn = stAdd.GetTurn();
				battleMng.GetLogBattle().Add(request.logid, new SubBattleTurn(this.timespan, SubBattleTurn.eCommand.EffectiveStatus, battleMng.own.battle_index, 0, eBATTLE_SIDE.DF, battleMng.own.battle_index, 0, p_kind, turn, stAdd.count, null, string.Empty, stAdd.id, 0, false, 0));
				// Both branches log the same entry. Only the delay differs: a message time when
				// there is text, a minimum wait when there is none, each scaled by speed.
				this.timespan += TimeSpan.FromSeconds(GAMEDEFINE.TIME_MESSAGE * this.speed);
			}
			else {
				int turn = stAdd.GetTurn();
				battleMng.GetLogBattle().Add(request.logid, new SubBattleTurn(this.timespan, SubBattleTurn.eCommand.EffectiveStatus, battleMng.own.battle_index, 0, eBATTLE_SIDE.DF, battleMng.own.battle_index, 0, p_kind, turn, stAdd.count, null, string.Empty, stAdd.id, 0, false, 0));
				this.timespan += TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_MIN * this.speed);
			}
		}
	}
}
