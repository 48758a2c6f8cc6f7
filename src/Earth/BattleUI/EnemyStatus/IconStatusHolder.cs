/*
 * Pools status icon layouts for the enemy-status scene. GetUnUsedIconStatus reuses the front of
 * the unused list or creates and loads a new icon. Release clears an icon's status and returns it
 * to the pool, and Dispose unloads every icon. A positive initial count preloads one icon, which
 * WaitInitialLoading hides once it has loaded; after that, IsInit is true. IsError reports a load
 * error found in any of the lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Earth.BattleUI.EnemyStatus {
	/// <summary>
	/// 敵の名前アイコンを管理するホルダー
	/// </summary>
	internal class IconStatusHolder : IDisposable {

		// 規定数を超えないように管理するリスト
		List<euiIconStatus> unUsedList;

		// 使用待ちのリスト
		List<euiIconStatus> usedList;

		// 初期化待ちのリスト
		List<euiIconStatus> initializeList;

		// 名前アイコンを持つシーンの参照
		euiBattleEnemyStatus scene;

		/// <summary>
		/// 既定のコンストラクタ
		/// </summary>
		/// <param name="euiEnemyStatus">頭上ステータスを持つシーン</param>
		/// <param name="initialCount">初期化するインスタンスの数</param>
		public IconStatusHolder(euiBattleEnemyStatus euiEnemyStatus, int initialCount) {
			unUsedList = new List<euiIconStatus>();
			usedList = new List<euiIconStatus>();
			scene = euiEnemyStatus;
			// Any positive count preloads only one icon; zero or less leaves initializeList null,
			// so IsInit starts true.
			if (0 < initialCount) {
				initializeList = new List<euiIconStatus>();
				var iconStatus = scene.AddLayout<euiIconStatus>();
				iconStatus.Load();
				unUsedList.Add(iconStatus);
				initializeList.Add(iconStatus);
			}
		}

		/// <summary>
		/// ロード時にエラーが発生したか。
		/// </summary>
		public bool IsError {
			get {
				// 初期化が終わっていないリストにエラーがあるか
				if (initializeList != null) {
					foreach (euiIconStatus work in initializeList) {
						if (work.isError) {
							return true;
						}
					}
				}
				// 使用待ちリストにエラーがあるか
				foreach (euiIconStatus work in usedList) {
					if (work.isError) {
						return true;
					}
				}
				// 未使用リストにエラーがあるか
				foreach (euiIconStatus work in unUsedList) {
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

			// Returns true while the preloaded icon is loading. Once it has loaded, it is hidden
			// and the list is dropped, so later calls return false.
			foreach (euiIconStatus work in initializeList) {
				if (!work.isLoaded) {
					return true;
				}
			}

			foreach (euiIconStatus work in initializeList) {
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
		/// 名前アイコンのインスタンスを確保する
		/// </summary>
		/// <param name="getIconStatusAction">取得したインスタンスの設定を行うデリゲート</param>
		/// <returns>確保した名前アイコンのインスタンス</returns>
		public euiIconStatus GetUnUsedIconStatus(Action<euiIconStatus> getIconStatusAction) {
			if (0 < unUsedList.Count) {
				var iconStatus = unUsedList[0];
				unUsedList.Remove(iconStatus);
				usedList.Add(iconStatus);
				if (getIconStatusAction != null) {
					getIconStatusAction(iconStatus);
				}
				return iconStatus;
			} else {
				// A new icon is marked used and returned before it has loaded; parenting and the
				// delegate wait for IconStatusLoadWait.
				var iconStatus = scene.AddLayout<euiIconStatus>();
				iconStatus.Load();
				scene.StartCoroutine(IconStatusLoadWait(iconStatus, getIconStatusAction));
				usedList.Add(iconStatus);
				return iconStatus;
			}
		}

		/// <summary>
		/// 読み込み完了まで待機した上で、取得デリゲートと親となる UiUtil.Directionalを設定する
		/// </summary>
		/// <param name="iconStatus">依頼した名前アイコン</param>
		/// <param name="onLoadedAction">名前アイコン取得時、設定を行うデリゲート</param>
		IEnumerator IconStatusLoadWait(euiIconStatus iconStatus, Action<euiIconStatus> onLoadedAction) {
			// An icon already in error at the start is never parented, and its delegate is not
			// called.
			if (iconStatus.isError) {
				yield break;
			}
			while (!iconStatus.isLoaded) {
				yield return 0;
			}

			uiUtil.SetParent(iconStatus.trans, scene.trans);
			iconStatus.trans.localPosition = UnityEngine.Vector3.zero;

			if (onLoadedAction != null) {
				onLoadedAction(iconStatus);
			}
		}

		/// <summary>
		/// 確保した名前アイコンのインスタンスを開放する
		/// </summary>
		/// <param name="iconStatus">開放する名前アイコンオブジェクト</param>
		public void Release(euiIconStatus iconStatus) {
			// Icons not currently handed out are ignored, so releasing one twice does nothing.
			if (!usedList.Contains(iconStatus)) {
				return;
			}

			usedList.Remove(iconStatus);
			unUsedList.Add(iconStatus);
			// Status is cleared before hiding, so a reused icon does not carry its previous
			// holder's status.
			iconStatus.ClearStatus();
			iconStatus.DispOff();
		}

		/// <summary>
		/// 使用しているすべてのインスタンスを開放する
		/// </summary>
		public void Dispose() {
			foreach (euiIconStatus work in usedList) {
				work.Unload();
			}
			foreach (euiIconStatus work in unUsedList) {
				work.Unload();
			}

			// Both lists end up null, so the holder cannot be used after Dispose.
			usedList.Clear();
			usedList = null;
			unUsedList.Clear();
			unUsedList = null;
		}
	}
}
