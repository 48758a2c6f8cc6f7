/*
 * Runs the first-launch title flow. In an error boot mode, it first shows the data or login error
 * screen and then soft-resets. Otherwise it loops the first-launch screen and the terms screen
 * until the terms are agreed to. The loop also exits early after a data-inherit or an accepted
 * full download, and those paths set euiSceneMng flags for later steps. CharaMake waits for the
 * character creation scene to load and finish. Movie only makes sure the screen is faded before
 * calling onEnd.
 */
using UnityEngine;
using System.Collections;

//==============================================================================
// 「スレッド : 初期画面」
//==============================================================================
public static class euiTitleSeqFirst {
	/// <summary>
	/// ブート時の状態
	/// </summary>
	public enum eBootMode {
		/// <summary>
		/// 通常
		/// </summary>
		Default,
		/// <summary>
		/// データ接続エラー
		/// </summary>
		DataError,
		/// <summary>
		/// ログインエラー
		/// </summary>
		LoginError,
	}

	//==============================================================================
	// シーケンス関数
	//==============================================================================
	/// <summary>
	/// トップ
	/// </summary>
	public static IEnumerator Top(int rq, eBootMode bootMode, System.Action onEnd) {
		euiTitleTopFirst.eResult resultFirst = euiTitleTopFirst.eResult.None;
		euiTitleLegal.eResult resultLegal = euiTitleLegal.eResult.None;

		///////////////////////////////////
		// データ接続エラー・ログインエラー
		// どちらかであれば初回ロゴから表示しない
		if(bootMode != eBootMode.Default) {
			// The error screens report only that they closed. Both error modes continue in the
			// same way after that.
			bool closeUI = false;
			euiScene titleUI = null;

			// データ接続エラー
			if(bootMode == eBootMode.DataError) {
				titleUI = Earth.TitleUI.DataError.Open(
					() => { closeUI = true; });
			}
			// ログインエラー
			else if(bootMode == eBootMode.LoginError) {
				titleUI = Earth.TitleUI.LoginFailed.Open(
					(int closeActionInt) => { closeUI = true; });
			}

			while(!titleUI.isInit) { yield return 0; }

			// 暗転消去
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

			// タッチを許可
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

			while(!closeUI) { yield return 0; }

			// タッチを禁止
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

			// onEnd runs before SoftResetImmediate is requested.
			if(onEnd != null) { onEnd(); }

			// タイトルをやり直す
			EarthUtil.SoftResetImmediate();
			yield return null;
		}

		///////////////////////////////////
		// 規約
		// 規約表示に同意するまでループ
		while(resultLegal != euiTitleLegal.eResult.Agree) {
			///////////////////////////////////
			// 初回ロゴ / ゲームスタート時の「スタート方法」画面表示
			//  - 背景は変えないので配置を使い回す
			//  - ゲームスタート時の「スタート方法」画面がキャンセルされたら初回画面へ戻された場合
			//  -    初回画面を表示しているので規約へ遷移させる

			// 背景
			var titleSky = Earth.TitleUI.Sky.Load();
			// The backgrounds and the first screen are loaded again on each pass of the loop,
			// because they are ended before the terms screen opens.
			var titleBG = Earth.TitleUI.BG.Load();

			// 初回ロゴのロード
			var titleFirst = Earth.TitleUI.TopFirst.Load();

			// 待機
			bool loading = true;
			while(loading) {
				loading = false;
				if(titleSky != null && !titleSky.isInit) { loading = true; }
				if(titleBG != null && !titleBG.isInit) { loading = true; }
				if(titleFirst != null && !titleFirst.isInit) { loading = true; }
				yield return null;
			}

			// 暗転消去
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

			// ローディング消去
			Earth.LoadingView.DispOff(true);
			while(Earth.LoadingView.IsActive()) {
				yield return null;
			}

			// 起動直後のメインBGM再生
			// 【タイトル】
			SingletonMonoBehaviour<SoundMng>.instance.PushBGM(
				"bgmTITLE", false, 1100);

			// タッチを許可
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

			// 開く
			if(titleSky != null) { titleSky.Disp(); }
			if(titleBG != null) { titleBG.Disp(); }
			if(titleFirst != null) { titleFirst.Disp(); }

			// まち
			while(titleFirst != null) {
				// As on the continue top screen, the wait ends either on a result or when the BGM
				// has stopped and no dialog is showing. The second case leaves the result at None
				// and restarts the title.
				resultFirst = titleFirst.result;
				if(resultFirst != euiTitleTopFirst.eResult.None) {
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
			if(titleFirst != null) {
				// The fade is drawn 100 above the first screen's render queue so that it covers
				// the screen while the scenes are torn down.
				SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, titleFirst.renderQueue + 100, 1.0f, 1.0f);
			}
			while(SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay()) {
				yield return null;
			}

			// 閉じる
			if(titleSky != null) { titleSky.EndScene(); titleSky = null; }
			if(titleBG != null) { titleBG.EndScene(); titleBG = null; }
			if(titleFirst != null) { titleFirst.EndScene(); titleFirst = null; }

			// フェードイン
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

			// 閉じ方と分岐
			if(resultFirst == euiTitleTopFirst.eResult.None) {
				// 何故か終了：タイトルをやり直す
				SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart = true;
				yield break;
			}
			else if(resultFirst == euiTitleTopFirst.eResult.LoadData) {
				// データ引き継ぎはseqではない処理を挟むので戻せない
				bool endDataUI = false;
				// Touch is enabled after opening so the player can use the inherit page. The flow
				// resumes when its close callback fires.
				Earth.WebViewUI.Bridge.OpenInheritURL(20000, () => endDataUI = true);

				// タッチを許可
				SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

				while(!endDataUI) { yield return 0; }

				// タッチを禁止
				SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

				// データ引き継ぎエントリー：各種状態初期化時に実行されるブリッジフラグ
				SingletonMonoBehaviour<euiSceneMng>.instance.titleDataInheritEntry = true;

				// This break leaves the terms loop without agreement, so onEnd runs with
				// titleDataInheritEntry set instead.
				break;
			}
			else if(resultFirst == euiTitleTopFirst.eResult.FullDownload) {
				// タッチを禁止
				SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

				// サーバー容量計算
				bool isCalc = true;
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
					// An accepted full download also leaves the terms loop, with titlePreDownload
					// set for the next step.
					break;
				}
				else {
					///////////////////////////////////
					// いいえ
					// タイトルをやり直し
					EarthUtil.SoftResetImmediate();
					yield return null;
				}
			}

			// 規約
			euiTitleLegal titleLegal;

			// 規約のロード
			titleLegal = Earth.TitleUI.Legal.Load();

			// 待機
			while(titleLegal != null) {
				// The loop waits for the terms scene to finish loading. A null result from Load
				// skips the terms screen.
				if(titleLegal.isInit) { break; }
				yield return null;
			}

			// フェード表示して開く
			if(titleLegal != null) {
				// The fade is placed one below the terms scene's render queue, which keeps the
				// terms screen above it.
				SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, titleLegal.renderQueue - 1, 1.0f, 0.0f);
				titleLegal.Disp();
			}

			// タッチを許可
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

			// まち
			while(titleLegal != null) {
				resultLegal = titleLegal.result;
				if(resultLegal != euiTitleLegal.eResult.None) {
					// シーン操作完了
					break;
				}
				yield return null;
			}

			// 規約を閉じる前にタッチを禁止
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

			// 閉じる演出をスタート
			if(titleLegal != null) {
				// The scene is ended only after its closing effect reports it is inactive.
				titleLegal.DispOff();
			}

			// 規約の終了
			while(titleLegal != null) {
				// 演出終了待ち
				if(!titleLegal.IsActive()) {
					titleLegal.EndScene();
					titleLegal = null;
					break;
				}
				yield return null;
			}

			// フェードイン
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

			// BGM演出は次シーン移行などで止まるまで待つ
			while(SingletonMonoBehaviour<SoundMng>.instance.IsPlayingBGM()) {
				// The next pass of the loop, which shows the first screen again, waits until the
				// BGM has stopped.
				yield return 0;
			}
		}

		// 規約についてOK時
		if(onEnd != null) { onEnd(); }
	}

	/// <summary>
	/// キャラメイク
	/// </summary>
	public static IEnumerator CharaMake(int rq, System.Action onEnd) {
		// フェード消去
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, rq, 1.0f, 0.0f);
		yield return null;

		// シーン初期化
		// ロード待ち処理 - startで読むことはない
		if(!Earth.CharaMake.Exists() || !Earth.CharaMake.IsLoaded()) {
			// ローディング再生
			Earth.LoadingView.Disp(true);
			// The loading view stays up until the character creation scene first exists and then
			// reports it has loaded, in that order.
			while(!Earth.CharaMake.Exists()) {
				yield return null;
			}
			while(!Earth.CharaMake.IsLoaded()) {
				yield return null;
			}
		}

		// ローディング消去
		Earth.LoadingView.DispOff(true);
		while(Earth.LoadingView.IsActive()) {
			yield return null;
		}

		// 開く
		Earth.CharaMake.Disp();

		// 暗転消去
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0.0f);

		// タッチを許可
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

		// まち
		while(Earth.CharaMake.IsMaking()) {
			yield return null;
		}

		// 暗転再生
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(true, 0, 0.0f, 0.0f);

		// タッチを禁止
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

		// The screen is left darkened and touch is left disabled for whatever step follows onEnd.
		if(onEnd != null) { onEnd(); }
	}

	/// <summary>
	/// OP動画再生
	/// </summary>
	public static IEnumerator Movie(int rq, System.Action onEnd) {
		// フェード再生：フェード暗転中であることを保証する
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, rq, 1.0f, 0.0f);

		// フェードが暗転状態に達するまで待つ
		yield return null;

		// The single frame yielded above gives the fade time to reach its dark state before onEnd
		// runs.
		if(onEnd != null) { onEnd(); }
	}
}
