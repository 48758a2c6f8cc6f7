/*
 * Wraps the title progress scene in static calls that look up the single euiTitleProgress instance
 * through nguiMng on every call. Open creates and starts the scene. The setters, state resets and
 * Close then act on that instance, and each one returns quietly when no scene is loaded. Close
 * hides the scene with its closing animation, whereas Unload ends it at once. In the
 * single-argument SetProgress and SetFileCount, -1 is passed as max so the scene reuses the last
 * maximum it stored.
 */
using UnityEngine;

namespace Earth.TitleUI {
	/// <summary>
	/// プログレスシーン
	/// </summary>
	public static class Progress {
		//======================================================
		// 開く
		//======================================================
		/// <summary>
		/// 「データ接続中」モードで開く
		/// </summary>
		public static euiTitleProgress OpenConnect() {
			return Open(euiTitleProgress.ViewType.Connect);
		}

		/// <summary>
		/// 「ダウンロード中」モードで開く
		/// </summary>
		public static euiTitleProgress OpenDownload() {
			return Open(euiTitleProgress.ViewType.Download);
		}

		/// <summary>
		/// 「ファイルチェック中」モードで開く
		/// </summary>
		public static euiTitleProgress OpenFileCheck() {
			return Open(euiTitleProgress.ViewType.FileCheck);
		}

		/// <summary>
		/// 表示
		/// </summary>
		public static euiTitleProgress Open(euiTitleProgress.ViewType type) {
			// euiTitleProgressはeuiScene継承の為、nguiMngを経由して表示
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			// The view type is applied only when the scene is created. If a progress scene already
			// exists, the type argument is ignored, so use ChangeViewMode or a ResetStateTo call
			// to switch an open scene.
			if(scene == null) {
				scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTitleProgress>();
				scene.viewType = type;
				scene.StartScene();
			}

			return scene;
		}

		//======================================================
		// 閉じる
		//======================================================
		/// <summary>
		/// 非表示にする
		/// </summary>
		/// <remarks>
		/// 非表示にして終了演出を再生する
		/// </remarks>
		public static void Close() {
			// euiTitleProgressはeuiScene継承の為、nguiMngを経由して表示
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			// Close does not unload the scene. In euiTitleProgress, the scene ends itself once its
			// "close" animation finishes.
			if(scene == null) {
				return;
			}
			scene.DispOff();
		}

		/// <summary>
		/// シーンを破棄する
		/// </summary>
		/// <remarks>
		/// 即時シーンを破棄する
		/// </remarks>
		public static void Unload() {
			// 演出再生せずにプログレスを終了
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiTitleProgress>();
		}

		//======================================================
		// UIメソッド
		//======================================================
		/// <summary>
		/// プログレス設定
		/// </summary>
		/// <param name="now">現在値</param>
		/// <param name="max">最大値（０なら無視）</param>
		public static void SetProgress(long now, long max) {
			// A max of -1 tells the scene to use its stored maximum. A positive max replaces the
			// stored value. Any other value is passed to the gauge unchanged.
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			if(scene == null) {
				return;
			}

			// UI更新
			scene.SetProgress(now, max);
		}

		/// <summary>
		/// プログレス設定
		/// </summary>
		/// <param name="now">現在値</param>
		public static void SetProgress(long now) {
			// 最大値は過去のを使い回す
			SetProgress(now, -1);
		}

		/// <summary>
		/// ファイル数セット
		/// </summary>
		/// <param name="now">現在値</param>
		/// <param name="max">最大値（０なら無視）</param>
		public static void SetFileCount(long now, long max) {
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			if(scene == null) {
				return;
			}

			// UI更新
			scene.SetFileCount(now, max);
		}

		/// <summary>
		/// ファイル数セット
		/// </summary>
		/// <param name="now">現在値</param>
		public static void SetFileCount(long now) {
			// 最大値は過去のを使い回す
			SetFileCount(now, -1);
		}

		/// <summary>
		/// 完了
		/// </summary>
		public static void SetComplete() {
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			if(scene == null) {
				return;
			}

			// UI更新
			scene.SetComplete();
		}

		/// <summary>
		/// アクティブ状態判定
		/// </summary>
		public static bool IsActive() {
			// euiTitleProgressはeuiScene継承の為、nguiMngを経由して表示
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			if(scene == null) {
				return false;
			}
			// Until SceneMain has finished loading and set isInit, the scene counts as inactive
			// even though it exists.
			if(scene.isInit == false) {
				return false;
			}

			// 有効（演出再生中含む）か
			return scene.IsActive();
		}

		// 見た目の状態変更のみ
		public static void ChangeViewMode(euiTitleProgress.ViewType viewType) {
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			// A reset happens only when the type actually changes, so calling this again with the
			// current type keeps the gauge's progress.
			if(scene != null
			&& scene.viewType != viewType) {
				// 状態遷移
				scene.ResetProgressState(viewType);
			}
		}
		// ダウンロード状態へ
		public static void ResetStateToDownload() {
			// Unlike ChangeViewMode, this always resets the gauge, even when the scene is already
			// in Download mode.
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			if(scene == null) {
				return;
			}

			// 状態遷移
			scene.ResetProgressState(euiTitleProgress.ViewType.Download);
		}
		// チェック状態へ
		public static void ResetStateToFileCheck() {
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			if(scene == null) {
				return;
			}

			// 状態遷移
			scene.ResetProgressState(euiTitleProgress.ViewType.FileCheck);
		}
		/// <summary>
		/// This also always resets the gauge, and ResetProgressState hides the progress label in
		/// Connect mode.
		/// </summary>
		public static void ResetStateToConnect() {
			euiTitleProgress scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleProgress>();
			if(scene == null) {
				return;
			}

			// 状態遷移
			scene.ResetProgressState(euiTitleProgress.ViewType.Connect);
		}
	}
}
