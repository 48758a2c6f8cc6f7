/*
 * Forwards battle UI requests, keyed by party number, to the euiBattleEnemyStatus component that
 * hangs off the battle window for that party. Each method resolves that component through Get,
 * which goes through Window.Get, and only then calls the matching method on it. Nothing is cached,
 * so each call repeats the lookup and follows the window currently registered for that party. Kill
 * and Revive differ from the rest: they also update the sub-party target cursor through
 * SubPartyUI, whether or not the enemy status UI was found.
 */
using UnityEngine;
using Earth.Battle;
using EnemyStatus = Earth.BattleUI.EnemyStatus;

namespace Earth.BattleUI {

/// <summary>
/// Static front for the enemy status UI of a battle window, looked up by party number. Every call
/// is a no-op, or returns a default, when the window or its enemy status UI is absent.
/// </summary>
public static class EnemyStatusUI {
	//-----------------------------------------------------------
	// 取得・解放.
	//-----------------------------------------------------------
	//親元オブジェクトを取得.
	public static bool Get( int partyNum, out euiBattleEnemyStatus enemyStatusUI ) {
		// Cleared first so the out value is null on both false paths: when no window exists, and
		// when the window has no enemy status UI. A true result therefore always means a non-null
		// component.
		enemyStatusUI = null;
		euiBattleWindow window;
		// Returns true only when both the window and its enemyStatusUI field exist.
		if( Window.Get( partyNum, out window ) ) {
			enemyStatusUI = window.enemyStatusUI;
			if( enemyStatusUI != null ) {
				return true;
			}
		}
		return false;
	}
	
	//引数で指定したエネミーを取得.
	public static EnemyStatus.Enemy GetEnemy( eBATTLE_INDEX index ) {
		euiBattleEnemyStatus enemyStatusUI;
		// Always looks up party 1, whatever party the enemy index belongs to.
		if( Get( 1, out enemyStatusUI ) ) {
			return enemyStatusUI.GetEnemy( index );
		}
		if( enemyStatusUI    != null ){
			return enemyStatusUI.GetEnemy( index );
		}
		return null;
	}

	//-----------------------------------------------------------
	// 更新.
	//-----------------------------------------------------------
	//更新を止める(敵状態UI、スキル待機UI).
	public static void Pause( int partyNum ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.Pause();
		}
	}

	//更新を再開.
	public static void Resume( int partyNum ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.Resume();
		}
	}

	//スキルの再使用待機ロックの解除を要求.
	public static void RequestSkillRecastLockRelease( int partyNum, eBATTLE_INDEX index, string skillId ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			// skillId is passed through unchanged, so it must match the id the enemy status UI
			// tracks for that enemy.
			enemyStatusUI.OnSkillRecastLockRelease( index, skillId );
		}
	}
	
	//-----------------------------------------------------------
	// 敵状態UIカスタマイズ
	//-----------------------------------------------------------
	
	//戦闘不能.
	public static void Kill( int partyNum, eBATTLE_INDEX index ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.Kill( index );
		}
		// Runs outside the lookup, so the target cursor stops pointing at this enemy even when no
		// enemy status UI is present.
		SubPartyUI.IgnoreTargetCursor(partyNum, index );
	}
	
	//復活(=表示)
	public static void Revive( int partyNum, eBATTLE_INDEX index ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.Revive( index );
		}
		// Also outside the lookup, so the enemy becomes targetable again even if its status
		// display could not be revived.
		SubPartyUI.ActiveTargetCursor(partyNum, index );
	}

	//ディスプレイ名を表示.
	public static void ShowDispName( int partyNum ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.ShowDispName();
		}
	}
	//ディスプレイ名を消す.
	public static void HideDispName( int partyNum ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.HideDispName();
		}
	}

	//HPゲージを表示.
	public static void ShowHpGauge( int partyNum ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.ShowHpGauge();
		}
	}
	//HPゲージを非表示.
	public static void HideHpGauge( int partyNum ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.HideHpGauge();
		}
	}

	//オフセット位置の更新.
	public static void UpdateOffset( int partyNum ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.UpdateOffset();
		}
	}

	//次戦闘に渡す敵ステータスUIの情報を取得
	public static EnemyUIContinueData GetEnemyUIContinueData( int partyNum ) {
		euiBattleWindow window;
		// Repeats the lookup that Get does, rather than calling Get.
		if( Window.Get( partyNum, out window ) ) {

			euiBattleEnemyStatus enemyStatusUI = window.enemyStatusUI;
			if( enemyStatusUI != null ) {
				// Returns the state the enemy status UI produces for the next battle to pick up.
				return enemyStatusUI.StoreEnemyUIContinueData();
			}
		}

		//取得情報がない(生成処理が行われていないなど)場合は初期値の情報を返す
		return new EnemyUIContinueData();
	}

	//指定した敵のスキルゲージのチャージ時間を取得
	public static float GetSkillGaugeChargedTime( int partyNum, eBATTLE_INDEX index ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			// Falls back to 0.0f when the UI is missing, so a caller cannot tell a missing UI from
			// an empty gauge.
			return enemyStatusUI.GetSkillGaugeChargedTime( index );
		}
		return 0.0f;
	}
	//指定した敵のスキルゲージの再使用待機時間を取得
	public static float GetSkillGaugeRecastTime( int partyNum, eBATTLE_INDEX index ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			return enemyStatusUI.GetSkillGaugeRecastTime( index );
		}
		return 0.0f;
	}

	//指定した敵が次に使うオーブの残り時間を取得
	public static float GetSkillIntervalAndChargeTime( int partyNum, eBATTLE_INDEX index ) {
		// Starts at zero so a missing UI yields 0. For example, an interval of 2.5 plus a recast
		// of 1.0 gives 3.5 seconds until the next orb.
		float intervalTime = 0.0f;
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			intervalTime += enemyStatusUI.GetSkillIntervalTime( index );
			intervalTime += enemyStatusUI.GetSkillGaugeRecastTime( index );
		}
		return intervalTime;
	}

	//指定した敵がこれから使用するスキルID取得
	public static string GetUseSkillId( int partyNum, eBATTLE_INDEX index ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			// Null when the UI is missing, so callers must check for null before using the id.
			return enemyStatusUI.GetUseSkillId( index );
		}
		return null;
	}


	//指定した敵のスキルゲージのチャージ中の管理時間の書き換え.
	public static void SetSkillGaugeChargedTime( int partyNum, eBATTLE_INDEX index, float time ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			// Overwrites the charge timer held by the UI and does not check the time value.
			enemyStatusUI.SetSkillGaugeChargedTime( index, time );
		}
	}

	//指定した敵のスキルゲージのリチャージ中の管理時間の書き換え.
	public static void SetSkillGaugeRealTime( int partyNum, eBATTLE_INDEX index, float time ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.SetSkillGaugeRealTime( index, time );
		}
	}

	//表示(敵状態 + スキル待機ゲージ).
	public static void Disp( int partyNum ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			// Shows the enemy status and the skill wait gauge together for the whole party.
			enemyStatusUI.Disp();
		}
	}
	
	//非表示(敵状態 + スキル待機ゲージ).
	public static void DispOff( int partyNum ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.DispOff();
		}
	}
	
	//表示(指定した敵状態 + スキル待機ゲージ).
	public static void Disp( int partyNum, eBATTLE_INDEX index ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			// Shows only the enemy at index, through ShowUI rather than Disp.
			enemyStatusUI.ShowUI( index );
		}
	}

	//非表示(指定した敵状態 + スキル待機ゲージ).
	public static void DispOff( int partyNum, eBATTLE_INDEX index ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.HideUI( index );
		}
	}
	//指定した敵が使うスキルを使用するまで待つ時間がゼロの場合にスキルチャージを開始する.
	public static void UseSkillJustTimeCall( int partyNum, eBATTLE_INDEX index ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			enemyStatusUI.UseSkillJustTimeCall( index );
		}
	}

	//指定したパーティの敵ゲージアニメーション速度を変更する
	public static void SetGaugeAnimationSpeed(int partyNum, float speed) {

		euiBattleEnemyStatus enemyStatusUI = null;

		// The lookup inside the loop uses partyNum only, so each pass targets the same UI, and a
		// failed lookup skips that pass.
		for (int i=1; i<=GAMEDEFINE.PARTY_MEMBER_MAX; i++) {
			if (!Get(partyNum, out enemyStatusUI)) {
				continue;
			}

			// BroadcastMessage reaches this transform and all its children, and
			// DontRequireReceiver lets objects without an OnBattleEffectSetSpeed handler be
			// skipped without an error.
			enemyStatusUI.trans.BroadcastMessage("OnBattleEffectSetSpeed", speed, SendMessageOptions.DontRequireReceiver);
		}
	}

	//指定した敵のスキル繰越
	public static void MultiOrbSkillUse( int partyNum, eBATTLE_INDEX index, string skillId, float recast ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			// recast is passed straight through with skillId for the enemy at index.
			enemyStatusUI.MultiOrbSkillUse( index, skillId, recast );
		}
	}
	//指定した敵のスキル再使用待機点滅
	public static void FlashGauge( int partyNum, eBATTLE_INDEX index, bool start ) {
		euiBattleEnemyStatus enemyStatusUI;
		if( Get( partyNum, out enemyStatusUI ) ) {
			// start chooses whether the recast flash begins or ends.
			enemyStatusUI.FlashGauge( index, start );
		}
	}
	/// <summary>
	/// Compiled out entirely unless ENABLE_WIDGET_DEPTH_ADJUST is defined, so calls cost nothing in
	/// other builds.
	/// </summary>
	[System.Diagnostics.Conditional("ENABLE_WIDGET_DEPTH_ADJUST")]
	public static void AdjustWidgetDepth( Transform target ) {
		uiUtil.SetDepthMin( target, -500 );
	}
}

} //namespace Earth.
