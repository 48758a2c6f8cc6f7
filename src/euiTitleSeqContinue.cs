/*
 * Runs the title top screen for a player who continues, and then decides where the title flow goes
 * next. The sky, background and top scenes are loaded, shown and polled until the top screen
 * reports a result. The scenes are then closed behind a fade. The result then selects the next
 * step: replaying the opening movie, restarting the title, confirming a restore or confirming a
 * full download. The restart branches set euiSceneMng.titleRestart and exit without calling onEnd.
 * A confirmed restore or full download sets titlePreDownload and falls through to onEnd.
 */
using UnityEngine;
using System.Collections;

//==============================================================================
// 「スレッド : タイトル」続き
//==============================================================================
public static class euiTitleSeqContinue {
	//==============================================================================
	// シーケンス関数
	//==============================================================================
	/// <summary>
	/// トップ
	/// </summary>
	public static IEnumerator Top(int rq, System.Action onEnd) {
		// 背景
		var titleSky = Earth.TitleUI.Sky.Load();
		var titleBG = Earth.TitleUI.BG.Load();

		// ゲームスタート画面のロード
		var titleTop = Earth.TitleUI.Top.Load();

		// 待機
		bool loading = true;
		// The loop waits until every scene that was created reports isInit. A scene whose Load
		// returned null is not waited for.
		while(loading) {
			loading = false;
			if(titleSky != null && !titleSky.isInit) { loading = true; }
			if(titleBG != null && !titleBG.isInit) { loading = true; }
			if(titleTop != null && !titleTop.isInit) { loading = true; }
			yield return null;
		}

		// 暗転消去
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);
		yield return null;

		// ローディング消去
		Earth.LoadingView.DispOff(true);
		while(Earth.LoadingView.IsActive()) {
			yield return null;
		}

		// 起動直後のメインBGM再生
		// 【タイトル】
		SingletonMonoBehaviour<SoundMng>.instance.PushBGM("bgmTITLE", false, 1100);

		// タッチを許可
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

		// 開く
		if(titleSky != null) { titleSky.Disp(); }
		if(titleBG != null) { titleBG.Disp(); }
		if(titleTop != null) { titleTop.Disp(); }

		// まち
		var topResult = euiTitleTop.eResult.None;
		// Besides an explicit result, the wait also ends when the BGM has stopped and no dialog is
		// showing. That case leaves topResult at None, which leads to a restart below.
		while(titleTop != null) {
			topResult = titleTop.result;
			if(topResult != euiTitleTop.eResult.None) {
				// シーン操作完了
				break;
			}

			// イベント起動時はシーン終了扱い
			if(!SingletonMonoBehaviour<SoundMng>.instance.IsPlayingBGM()
			&& !Earth.Dialog.IsDisp()
			) {
				break;
			}

			yield return null;
		}

		// タッチを禁止
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

		// BGMを戻す
		SingletonMonoBehaviour<SoundMng>.instance.PopBGM(true);

		// フェード強制表示
		if(titleTop != null) {
			// The fade is drawn 100 above the top screen's render queue so that it covers the
			// screen while the scenes are torn down.
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, titleTop.renderQueue + 100, 1.0f, 1.0f);
		}
		while(SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay()) {
			yield return null;
		}

		// 閉じる
		if(titleSky != null) { titleSky.EndScene(); titleSky = null; }
		if(titleBG != null) { titleBG.EndScene(); titleBG = null; }
		if(titleTop != null) { titleTop.EndScene(); titleTop = null; }

		// おまけ：OP動画再生
		if(topResult == euiTitleTop.eResult.Movie) {
			// 前シーンのBGMが終わるまで待つ
			while(SingletonMonoBehaviour<SoundMng>.instance.IsBGMFadeout()) {
				yield return null;
			}

			// 動画再生
			Glue.Movie.PlayMovie();

			// 動画再生終了待ち
			while(Glue.Movie.WaitForMovieEnd()) {
				yield return null;
			}
			// After the movie, there is a one-second pause, and then the title restarts instead of
			// continuing to onEnd.
			yield return new WaitForSeconds(1f);

			// タイトルをやり直す
			SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart = true;
			yield break;
		}

		// A None result restarts the title, just as the Movie branch does.
		if(topResult == euiTitleTop.eResult.None) {
			// 何故か終了：タイトルをやり直す
			SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart = true;
			yield break;
		}
		else if(topResult == euiTitleTop.eResult.Restore) {
			// 引き継ぎ時は中断UIを消去して確認UIに差し替える

			// 暗転消去
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

			// タッチを許可
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

			// ダウンロードで引き継ぎ
			var isDownload = false;
			var isEndUI = false;
			Earth.TitleUI.ConfirmRestore.Open(
				(bool value) => {
					isDownload = value;
					isEndUI = true;
				});
			while(!isEndUI) {
				yield return 0;
			}

			// タッチを禁止
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

			// If the player chooses to restore by download, topResult stays Restore. That skips
			// the FullDownload block and reaches onEnd with titlePreDownload set.
			if(isDownload) {
				///////////////////////////////////
				// ダウンロードで引き継ぎ
				// 「中断」は消去されず、確認で繋がって全チェックが回る
				SingletonMonoBehaviour<euiSceneMng>.instance.titlePreDownload = true;
			}
			else {
				// 通常の引き継ぎ
				// タイトルをやり直す
				SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart = true;
				yield break;
			}
		}

		///////////////////////////////////
		// コンテンツ容量判定
		if(topResult == euiTitleTop.eResult.FullDownload) {
			// 暗転消去
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

			// タッチを禁止、常時ダウンロード時がこのシーンの目的
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

			// サーバー容量計算
			bool isCalc = true;
			// Any download confirmation waits until the server size refresh calls back. The size
			// passed to the callback is not used here.
			SingletonMonoBehaviour<AssetDownloader>.instance.RefreshServerUpdateInfo(
				(int filesize) => { isCalc = false; });
			while(isCalc) {
				yield return null;
			}

			// 確認UI表示
			bool isDownload = false;
			var kind = Earth.TitleUI.ConfirmDownload.eKind.FullDL;
			var confirmUI = Earth.TitleUI.ConfirmDownload.Open(
				kind,
				(bool value) => {
					isDownload = value;
				});
			while(confirmUI != null) {
				yield return null;
			}

			// ダウンロード先と分岐
			if(isDownload) {
				///////////////////////////////////
				// はい→ダウンロードシーンへ
				SingletonMonoBehaviour<euiSceneMng>.instance.titlePreDownload = true;
			}
			else {
				///////////////////////////////////
				// いいえ
				// タイトルをやり直し
				EarthUtil.SoftResetImmediate();
				yield return null;
			}
		}

		// onEnd is reached only by the paths that did not set titleRestart and exit early.
		if(onEnd != null) { onEnd(); }
	}
}
