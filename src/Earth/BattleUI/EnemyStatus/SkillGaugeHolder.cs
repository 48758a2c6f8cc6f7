/*
 * Pools enemy special-skill gauge layouts for the enemy-status scene. GetUnUsedSkillGauge moves a
 * gauge from the unused list to the used list, creating and loading a new one when none is free.
 * Release moves it back and resets its charge state and skill. A positive initial count preloads
 * one gauge, which WaitInitialLoading hides once loaded. Pause and Resume set the pause flag on
 * every pooled gauge, whether used or not.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Earth.BattleUI.EnemyStatus {
	/// <summary>
	/// 敵の必殺技ゲージ管理クラス
	/// </summary>
	internal class SkillGaugeHolder : IDisposable {

		// 規定数を超えないように管理するリスト
		List<euiBattleEnemySkillGauge> unUsedList;
		// 使用待ちのリスト
		List<euiBattleEnemySkillGauge> usedList;
		// 初期化待ちのリスト
		List<euiBattleEnemySkillGauge> initializeList;

		// 必殺技ゲージを持つシーンの参照
		euiBattleEnemyStatus scene;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="euiEnemyStatus">頭上ステータスを持つシーン</param>
		/// <param name="initialCount">初期化するインスタンスの数</param>
		public SkillGaugeHolder(euiBattleEnemyStatus euiEnemyStatus, int initialCount) {
			unUsedList = new List<euiBattleEnemySkillGauge>();
			usedList = new List<euiBattleEnemySkillGauge>();
			scene = euiEnemyStatus;
			// Any positive count preloads a single gauge, kept in both unUsedList and
			// initializeList until its load completes.
			if (0 < initialCount) {
				initializeList = new List<euiBattleEnemySkillGauge>();
				var dispName = scene.AddLayout<euiBattleEnemySkillGauge>();
				dispName.Load();
				unUsedList.Add(dispName);
				initializeList.Add(dispName);
			}
		}


		/// <summary>
		/// ロード時にエラーが発生したか。
		/// </summary>
		public bool IsError {
			get {
				// 初期化が終わっていないリストにエラーがあるか
				if (initializeList != null) {
					foreach (euiBattleEnemySkillGauge work in initializeList) {
						if (work.isError) {
							return true;
						}
					}
				}
				// 使用待ちリストにエラーがあるか
				foreach (euiBattleEnemySkillGauge work in usedList) {
					if (work.isError) {
						return true;
					}
				}
				// 未使用リストにエラーがあるか
				foreach (euiBattleEnemySkillGauge work in unUsedList) {
					if (work.isError) {
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// 初期化時のロード個数が満たされているか確認
		/// </summary>
		/// <returns><c>true</c> 初期化時のロードが終わっていない。<c>false</c> 満たされた</returns>
		public bool WaitInitialLoading() {
			// Polled until false: it stays true while the preloaded gauge is loading, then hides
			// it and drops the list, so IsInit turns true.
			if (initializeList == null) {
				return false;
			}

			foreach (euiBattleEnemySkillGauge work in initializeList) {
				if (!work.isLoaded) {
					return true;
				}
			}

			foreach (euiBattleEnemySkillGauge work in initializeList) {
				work.DispOff();
			}
			initializeList.Clear();
			initializeList = null;
			return false;
		}

		public bool IsInit {
			get {
				return initializeList == null ? true : false;
			}
		}

		/// <summary>
		/// 必殺技ゲージのインスタンスを確保する
		/// </summary>
		/// <param name="getSkillGaugeAction">取得したインスタンスの設定を行うデリゲート</param>
		/// <returns>確保した必殺技ゲージのインスタンス</returns>
		public euiBattleEnemySkillGauge GetUnUsedSkillGauge(Action<euiBattleEnemySkillGauge> getSkillGaugeAction) {
			// A pooled gauge is already loaded, so the delegate runs before the gauge is returned.
			if (0 < unUsedList.Count) {
				var dispName = unUsedList[0];
				unUsedList.Remove(dispName);
				usedList.Add(dispName);
				if (getSkillGaugeAction != null) {
					getSkillGaugeAction(dispName);
				}
				return dispName;
			} else {
				// A new gauge is marked used and returned before loading; SkillGaugeLoadWait
				// parents it to the scene at local position zero and only then runs the delegate.
				var dispName = scene.AddLayout<euiBattleEnemySkillGauge>();
				dispName.Load();
				scene.StartCoroutine(SkillGaugeLoadWait(dispName, getSkillGaugeAction));
				usedList.Add(dispName);
				return dispName;
			}
		}
	
		/// <summary>
		/// 読み込み完了まで待機した上で、取得デリゲートと親となる UiUtil.Directionalを設定する
		/// </summary>
		/// <param name="manageObject">依頼した必殺技ゲージ</param>
		/// <param name="onLoadedAction">必殺技ゲージ取得時、設定を行うデリゲート</param>
		IEnumerator SkillGaugeLoadWait(euiBattleEnemySkillGauge manageObject, Action<euiBattleEnemySkillGauge> onLoadedAction) {
			// Error is checked only before waiting, so a gauge already in error is never parented
			// and gets no delegate call.
			if (manageObject.isError) {
				yield break;
			}
			while (!manageObject.isLoaded) {
				yield return 0;
			}

			uiUtil.SetParent(manageObject.trans, scene.trans);
			manageObject.trans.localPosition = UnityEngine.Vector3.zero;

			if (onLoadedAction != null) {
				onLoadedAction(manageObject);
			}
		}

		/// <summary>
		/// 確保した必殺技ゲージのインスタンスを開放する
		/// </summary>
		/// <param name="manageObject">開放する必殺技ゲージオブジェクト</param>
		public void Release(euiBattleEnemySkillGauge manageObject) {
			// Gauges not currently handed out are ignored, so a second Release does nothing.
			if (!usedList.Contains(manageObject)) {
				return;
			}

			usedList.Remove(manageObject);
			unUsedList.Add(manageObject);
			// Charged, canCharge and skillId are cleared before DestroyOnly and DispOff, so a
			// reused gauge starts uncharged with no skill.
			manageObject.charged = false;
			manageObject.canCharge = false;
			manageObject.skillId = null;
			manageObject.DestroyOnly();
			manageObject.DispOff();
		}

		/// <summary>
		/// 使用しているすべてのインスタンスを開放する
		/// </summary>
		public void Dispose() {
			foreach (euiBattleEnemySkillGauge work in usedList) {
				work.Unload();
			}
			foreach (euiBattleEnemySkillGauge work in unUsedList) {
				work.Unload();
			}

			usedList.Clear();
			// Both lists are null after this, so the holder cannot be used again.
			usedList = null;
			unUsedList.Clear();
			unUsedList = null;
		}

		/// <summary>
		/// ポーズ
		/// </summary>
		public void Pause() {
			foreach(euiBattleEnemySkillGauge work in usedList) {
				work.pause = true;
			}
			// Unused gauges are paused too, so a gauge handed out during a pause stays paused
			// until Resume.
			foreach(euiBattleEnemySkillGauge work in unUsedList) {
				work.pause = true;
			}
		}

		/// <summary>
		/// ポーズ解除
		/// </summary>
		public void Resume() {
			foreach (euiBattleEnemySkillGauge work in usedList) {
				work.pause = false;
			}
			foreach (euiBattleEnemySkillGauge work in unUsedList) {
				work.pause = false;
			}
		}
	}
}
