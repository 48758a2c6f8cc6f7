/*
 * Pools enemy name displays, created as layouts on the owning enemy-status scene, so they can be
 * reused instead of rebuilt. Instances move between an unused list and a used list.
 * GetUnUsedDispName takes one out, creating and loading a new one when the pool is empty, and
 * Release puts it back. An optional preload is tracked in a separate initialize list, which
 * WaitInitialLoading drops once the preload has loaded, and that makes IsInit true. Show and Hide
 * act only on instances currently handed out.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Earth.BattleUI.EnemyStatus {
	/// <summary>
	/// 敵の名前表示を管理するクラス
	/// </summary>
	internal class DispNameHolder : IDisposable {

		public bool isVisible { get; private set; }

		// 規定数を超えないように管理するリスト
		List<euiBattleEnemyDispName> unUsedList;
		// 使用待ちのリスト
		List<euiBattleEnemyDispName> usedList;
		// 初期化待ちのリスト
		List<euiBattleEnemyDispName> initializeList;

		// 名前表示を行うシーンの参照
		euiBattleEnemyStatus scene;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="euiEnemyStatus">頭上ステータスを持つシーン</param>
		/// <param name="initialCount">初期化するインスタンスの数</param>
		public DispNameHolder(euiBattleEnemyStatus euiEnemyStatus, int initialCount) {
			unUsedList = new List<euiBattleEnemyDispName>();
			usedList = new List<euiBattleEnemyDispName>();
			scene = euiEnemyStatus;
			// Any positive initialCount preloads a single instance, which sits in both unUsedList
			// and initializeList until WaitInitialLoading sees it loaded. Zero or less leaves
			// initializeList null, so IsInit is true at once.
			if (0 < initialCount) {
				initializeList = new List<euiBattleEnemyDispName>();
				var dispName = scene.AddLayout<euiBattleEnemyDispName>();
				dispName.Load(scene.loadPriority);
				unUsedList.Add(dispName);
				initializeList.Add(dispName);
			}
			isVisible = false;
		}


		/// <summary>
		/// ロード時にエラーが発生したか。
		/// </summary>
		public bool IsError {
			// One instance can be in initializeList and unUsedList at once and is then checked
			// twice; the first error found ends the scan.
			get {
				// 初期化が終わっていないリストにエラーがあるか
				if (initializeList != null) {
					foreach (euiBattleEnemyDispName work in initializeList) {
						if (work.isError) {
							return true;
						}
					}
				}
				// 使用待ちリストにエラーがあるか
				foreach (euiBattleEnemyDispName work in usedList) {
					if (work.isError) {
						return true;
					}
				}
				// 未使用リストにエラーがあるか
				foreach (euiBattleEnemyDispName work in unUsedList) {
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
			// Meant to be polled until it returns false. It returns true while any preloaded
			// instance is still loading. Once all have loaded, they are hidden and the list is
			// dropped, so every later call returns false immediately.
			if (initializeList == null) {
				return false;
			}

			foreach (euiBattleEnemyDispName work in initializeList) {
				if (!work.isLoaded) {
					return true;
				}
			}

			foreach (euiBattleEnemyDispName work in initializeList) {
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
		/// 名前表示のインスタンスーを確保する
		/// </summary>
		/// <param name="getDispNameAction">取得したインスタンスの設定を行うデリゲート</param>
		/// <returns>確保した名前表示のインスタンス</returns>
		public euiBattleEnemyDispName GetUnUsedDispName(Action<euiBattleEnemyDispName> getDispNameAction) {
			// Takes from the front of the pool and runs the delegate at once. For example, with
			// unused [A, B], A is moved to used and returned, leaving [B].
			if (0 < unUsedList.Count) {
				var dispName = unUsedList[0];
				unUsedList.Remove(dispName);
				usedList.Add(dispName);
				if (getDispNameAction != null) {
					getDispNameAction(dispName);
				}
				return dispName;
			} else {
				// With an empty pool, the new instance is marked used and returned before it has
				// loaded, so callers must not assume it is ready. Its delegate runs later from
				// DispNameLoadWait, after it is parented to the scene at local position zero.
				var dispName = scene.AddLayout<euiBattleEnemyDispName>();
				dispName.Load(scene.loadPriority);
				scene.StartCoroutine(DispNameLoadWait(dispName, getDispNameAction));
				usedList.Add(dispName);
				return dispName;
			}
		}

		/// <summary>
		/// 読み込み完了まで待機した上で、取得デリゲートと親となる UiUtil.Directionalを設定する
		/// </summary>
		/// <param name="manageObject">依頼した名前付きレイヤ</param>
		/// <param name="onLoadedAction">名前付きレイヤ取得時、設定を行うデリゲート</param>
		IEnumerator DispNameLoadWait(euiBattleEnemyDispName manageObject, Action<euiBattleEnemyDispName> onLoadedAction) {
			// Error is checked only before waiting; an instance already in error is never parented
			// and its delegate never runs.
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
		/// 確保した名前表示のインスタンスを開放する
		/// </summary>
		/// <param name="manageObject">開放する名前表示オブジェクト</param>
		public void Release(euiBattleEnemyDispName manageObject) {
			// Instances not handed out by this holder, or already released, are ignored, so a
			// second Release does nothing.
			if (!usedList.Contains(manageObject)) {
				return;
			}

			usedList.Remove(manageObject);
			unUsedList.Add(manageObject);
			manageObject.DispOff();
		}

		/// <summary>
		/// 使用しているすべてのインスタンスを開放する
		/// </summary>
		public void Dispose() {
			// After this both lists are null, so no other member may be called on the holder.
			foreach (euiBattleEnemyDispName work in usedList) {
				work.Unload();
			}
			foreach (euiBattleEnemyDispName work in unUsedList) {
				work.Unload();
			}

			usedList.Clear();
			usedList = null;
			unUsedList.Clear();
			unUsedList = null;
		}

		/// <summary>
		/// 名前表示を行う
		/// </summary>
		public void Show() {
			isVisible = true;
			foreach (euiBattleEnemyDispName work in usedList) {
				work.Disp();
			}
		}

		/// <summary>
		/// 名前表示を行わない
		/// </summary>
		public void Hide() {
			isVisible = false;
			foreach (euiBattleEnemyDispName work in usedList) {
				// Instances whose property is a BossAttribute stay displayed, so those names
				// remain visible while the rest are hidden.
				if (!(work.property is BossAttribute)) {
					work.DispOff();
				}
			}
		}

		/// <summary>
		/// 名前表示の扱いを補助するための属性
		/// </summary>
		public sealed class BossAttribute {

			/// <summary>
			/// 既定のコンストラクタ
			/// </summary>
			public BossAttribute() {
			}
		}
	}
}
