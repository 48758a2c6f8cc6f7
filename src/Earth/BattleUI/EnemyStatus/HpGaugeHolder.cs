/*
 * Pools EnemyHpGauge wrappers for the enemy-status scene, using the same unused, used and
 * initialize lists as the other holders. Each gauge is built by createInstance as an enemy HP
 * layout. A preloaded gauge gets Init and is hidden in WaitInitialLoading. A gauge created on
 * demand gets Init and scene parenting in HpGaugeLoadWait. Show, Hide and RequestGaugeOpen touch
 * only gauges currently handed out. Dispose empties the lists but keeps them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Earth.Battle;
using UnityEngine;

namespace Earth.BattleUI.EnemyStatus {
	/// <summary>
	/// 敵のHPゲージを管理するクラス
	/// </summary>
	internal class HpGaugeHolder : IDisposable {

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="euiEnemyStatus">頭上ステータスを持つシーン</param>
		/// <param name="initialCount">初期化するインスタンスの数</param>
		public HpGaugeHolder(euiBattleEnemyStatus euiEnemyStatus, int initialCount) {
			unUsedList = new List<EnemyHpGauge>();
			usedList = new List<EnemyHpGauge>();
			scene = euiEnemyStatus;
			// A positive initialCount preloads a single gauge, listed both as unused and as
			// awaiting initialization.
			if (0 < initialCount) {
				this.initializeList = new List<EnemyHpGauge>();
				var hpGaugeUI = createInstance();
				unUsedList.Add(hpGaugeUI);
				initializeList.Add(hpGaugeUI);
			}
		}

		/// <summary>
		/// ロード時にエラーが発生したか。
		/// </summary>
		public bool IsError {
			get {
				// 初期化が終わっていないリストにエラーがあるか
				if (initializeList != null) {
					foreach (var work in initializeList) {
						if (work.isError) {
							return true;
						}
					}
				}
				// 使用待ちリストにエラーがあるか
				foreach (var work in usedList) {
					if (work.isError) {
						return true;
					}
				}
				// 未使用リストにエラーがあるか
				foreach (var work in unUsedList) {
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
			if (initializeList == null) {
				return false;
			}

			foreach (var work in initializeList) {
				if (!work.isLoaded) {
					return true;
				}
			}

			foreach (var work in initializeList) {
				// Init runs only after loading has completed, here and in HpGaugeLoadWait alike.
				work.Init();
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
		/// HPゲージのインスタンスを確保する
		/// </summary>
		/// <param name="getGaugeAction">取得したインスタンスの設定を行うデリゲート</param>
		/// <returns>確保したHPゲージのインスタンス</returns>
		public EnemyHpGauge GetUnUsedGauge(Action<EnemyHpGauge> getGaugeAction) {
			if (0 < unUsedList.Count) {
				var hpGaugeUI = unUsedList[0];
				unUsedList.Remove(hpGaugeUI);
				usedList.Add(hpGaugeUI);

				// A reused gauge may still be flashing from its last owner, so the flash is
				// stopped before the delegate runs.
				hpGaugeUI.StopGaugeFlash();

				if (getGaugeAction != null) {
					getGaugeAction(hpGaugeUI);
				}

				return hpGaugeUI;
			} else {
				// With an empty pool, the new gauge is returned unloaded. It is neither
				// initialized nor parented until HpGaugeLoadWait sees it loaded, and only then
				// does the delegate run.
				var hpGaugeUI = createInstance();
				scene.StartCoroutine(HpGaugeLoadWait(hpGaugeUI, getGaugeAction));
				usedList.Add(hpGaugeUI);
				return hpGaugeUI;
			}
		}

		/// <summary>
		/// 読み込み完了まで待機した上で、初期化と 親UiUtil.Directionalの初期化を行う
		/// </summary>
		/// <param name="gauge">依頼したHPゲージ</param>
		/// <param name="onLoadedAction">HPゲージ取得時、設定を行うデリゲート</param>
		IEnumerator HpGaugeLoadWait(EnemyHpGauge gauge, Action<EnemyHpGauge> onLoadedAction) {
			if (gauge.isError) {
				yield break;
			}
			while (!gauge.isLoaded) {
				yield return 0;
			}

			// Error is checked again after loading, so a gauge that loads with an error is never
			// initialized or passed to the delegate.
			if (gauge.isError) {
				yield break;
			}
			gauge.Init();
			gauge.SetParent(scene.trans);

			if (onLoadedAction != null) {
				onLoadedAction(gauge);
			}
		}

		/// <summary>
		/// 確保したHPゲージのインスタンスを開放する
		/// </summary>
		/// <param name="gauge">開放するHPゲージオブジェクト</param>
		public void Release(EnemyHpGauge gauge) {
			if (!usedList.Contains(gauge)) {
				return;
			}

			usedList.Remove(gauge);
			unUsedList.Add(gauge);
			// Both the alpha and the layout display are turned off, so a reused gauge stays
			// invisible until Show or OpenAnimation is called.
			gauge.Hide();
			gauge.DispOff();
		}

		/// <summary>
		/// 使用しているすべてのインスタンスを開放する
		/// </summary>
		public void Dispose() {
			foreach (var work in usedList) {
				work.Unload();
			}
			foreach (var work in unUsedList) {
				work.Unload();
			}

			usedList.Clear();
			unUsedList.Clear();
		}

		public void RequestGaugeOpen() {
			// Does nothing until the preload has finished.
			if (!IsInit) {
				return;
			}

			foreach (var gauge in usedList) {
				gauge.OpenAnimation();
			}
		}

		private EnemyHpGauge createInstance() {
			var gauge = scene.AddLayout<euiGauge>();
			gauge.Load(euiGauge.GaugeType.HP_ENEMY);
			return new EnemyHpGauge(gauge);
		}

		// 規定数を超えないように管理するリスト
		List<EnemyHpGauge> unUsedList;
		// 使用待ちのリスト
		List<EnemyHpGauge> usedList;
		// 初期化待ちのリスト
		List<EnemyHpGauge> initializeList;

		// HPゲージを持つシーンの参照
		euiBattleEnemyStatus scene;

		/// <summary>
		/// HPゲージを表示する
		/// </summary>
		public void Show() {
			foreach (var gauge in usedList) {
				gauge.Show();
			}
		}

		/// <summary>
		/// HPゲージを表示しない
		/// </summary>
		public void Hide() {
			foreach (var gauge in usedList) {
				gauge.Hide();
			}
		}

	}
}
