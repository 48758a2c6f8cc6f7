/*
 * Provides the coroutine steps shared by the title flow. Load and Unload manage a cached set of
 * eight title assets kept in euiSceneMng.titleUI. The other steps clear the fade and the loading
 * view, run one UI or download phase to its end, and then invoke onEnd. Download phases drive the
 * enumerator from Earth.TitleUI.Downloading.Update themselves and pass on each value it yields.
 */
using UnityEngine;
using System.Collections;

//==============================================================================
// 「スレッド : タイトル」共通ユーティリティ
//==============================================================================
public static class euiTitleSeqCommon {
	//==============================================================================
	// シーケンス関数
	//==============================================================================
	/// <summary>
	/// ファイルダウンロード完了チェック
	/// </summary>
	public static bool IsDownloaded() {
		return SingletonMonoBehaviour<AssetDownloader>.instance.isFinishDownload;
	}

	/// <summary>
	/// アセットロード
	/// </summary>
	public static IEnumerator Load(System.Action onEnd) {
		// Assets are loaded only when no cached set exists. Otherwise onEnd fires at once.
		if(SingletonMonoBehaviour<euiSceneMng>.instance.titleUI == null) {
			nguiObject[] files = {
				new nguiObject("Load_Gauge_UI"),
				new nguiObject("Title_UI_2"),
				new nguiObject("Title_Sky"),
				new nguiObject("ef_Title_shooting_star"),
				new nguiObject("Title_Bg"),
				new nguiObject("ef_Title_Cloud"),
				new nguiObject("Title_Anime_UI"),
				new nguiObject("Title_Start_btn_UI"),
			};

			// アセットの読み込みを待つ
			System.Func<bool> isLoading = () => {
				int count = files.Length;
				for(int i = 0; i < count; i++) {
					if(!files[i].isLoaded) {
						return true;
					}
				}
				return false;
			};
			bool loading = true;
			// The loop always yields at least one frame, even when every asset is already loaded.
			while(loading) {
				loading = isLoading();
				yield return null;
			}

			// The cache is stored only after every asset reports loaded. Unload clears it, so the
			// next Load reads the assets again.
			SingletonMonoBehaviour<euiSceneMng>.instance.titleUI = files;
		}

		if(onEnd != null) { onEnd(); }

		yield break;
	}

	/// <summary>
	/// アセット破棄
	/// </summary>
	public static void Unload() {
		nguiObject[] files = SingletonMonoBehaviour<euiSceneMng>.instance.titleUI;
		if(files != null) {
			// Assets are released in the reverse of the order they were created in.
			int count = files.Length - 1;
			for(int i = count; 0 <= i; --i) {
				var file = files[i];
				file.Unload();
			}
			SingletonMonoBehaviour<euiSceneMng>.instance.titleUI = null;
		}
	}

	/// <summary>
	/// 注意喚起
	/// </summary>
	public static IEnumerator Caution(int rq, System.Action onEnd) {
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);
		yield return null;

		// ローディング消去
		Earth.LoadingView.DispOff(true);
		while(Earth.LoadingView.IsActive()) {
			yield return null;
		}

		// シーン
		Earth.TitleUI.Caution.Open();

		// まち
		while(Earth.TitleUI.Caution.IsActive()) {
			yield return null;
		}

		if(onEnd != null) { onEnd(); }
	}

	/// <summary>
	/// ダウンロード.確認
	/// </summary>
	public static IEnumerator ConfirmDownload(Earth.TitleUI.ConfirmDownload.eKind kind, int rq, System.Action onEnd) {
		// ローディング消去
		Earth.LoadingView.DispOff(true);
		while(Earth.LoadingView.IsActive()) {
			yield return null;
		}

		// フェード消去
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

		// 操作できない状態に
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

		// シーン
		var scene = Earth.TitleUI.ConfirmDownload.Open(kind);

		// まち
		while(scene != null) {
			yield return null;
		}

		if(onEnd != null) { onEnd(); }
	}

	/// <summary>
	/// ダウンロード中
	/// </summary>
	public static IEnumerator Downloading(int rq, System.Action onEnd) {
		// ローディング消去
		Earth.LoadingView.DispOff(true);
		while(Earth.LoadingView.IsActive()) {
			yield return null;
		}

		// フェード消去
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

		// ダウンロード
		if(!IsDownloaded()) {
			// The download phase is skipped entirely once AssetDownloader reports it has finished.
			var update = Earth.TitleUI.Downloading.Update(
				() => Earth.Download.UpdateProgress());
			while(update.MoveNext()) {
				yield return update.Current;
			}

			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);
		}

		if(onEnd != null) { onEnd(); }
	}

	/// <summary>
	/// ファイル全チェック→常時ダウンロード
	/// </summary>
	public static IEnumerator FileVerifyAndDownload(int rq, System.Action onEnd) {
		// 常時ダウンロードを実行
		var update = Earth.TitleUI.Downloading.Update(
			() => Earth.Download.UpdateProgressFull());
		// Unlike Downloading, this runs the full update without checking IsDownloaded first.
		while(update.MoveNext()) {
			yield return update.Current;
		}

		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

		if(onEnd != null) { onEnd(); }
	}
}
