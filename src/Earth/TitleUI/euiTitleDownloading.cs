/*
 * Drives the title-screen download display. DownloadInfo turns a byte count into a size label and
 * three estimated-time messages. euiTitleDownloading shows the animated Title_Anime_UI logo and
 * opens or closes the shared progress bar. Downloading.Update runs the whole sequence as a
 * coroutine: it loads the sky, background and logo scenes and waits until all three are
 * initialized. It then shows them with download music and waits for the progress bar to become
 * active and for the caller's isDownloading delegate to return false. Finally it completes the
 * bar, fades out, ends the scenes and triggers a soft reset.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Earth.TitleUI {

    //---------------------------------------------------------------------------
    //	UI補助（プログレスバー）
    //---------------------------------------------------------------------------
    public class DownloadInfo {
        /// <summary>
        /// Each message is created by GetInfo or Identity. Clear releases each message and sets it
        /// to null, so a second Clear finds only nulls and does nothing.
        /// </summary>
        public msgInfo fileSize;
        public msgInfo timeLine1;
        public msgInfo timeLine2;
        public msgInfo timeLine3;

        public DownloadInfo() {
        }

        public void Clear() {
            if (fileSize != null) { fileSize.Clear(); fileSize = null; }
            if (timeLine1 != null) { timeLine1.Clear(); timeLine1 = null; }
            if (timeLine2 != null) { timeLine2.Clear(); timeLine2 = null; }
            if (timeLine3 != null) { timeLine3.Clear(); timeLine3 = null; }
        }

        public static DownloadInfo Identity {
            get {
                // Builds a new instance on every read, using fixed values instead of a measured
                // size. Here fileSize is a SYSTEM message, while GetInfo produces a BARE_MSG
                // label.
                DownloadInfo info = new DownloadInfo();
                info.fileSize = new msgInfo("600MB", eMsgKind.SYSTEM);
                info.timeLine1 = new msgInfo("SYS_RETIME_3", eMsgKind.BARE_MSG);
                info.timeLine1.InsertMsg("m", 200);
                info.timeLine2 = new msgInfo("SYS_RETIME_3", eMsgKind.BARE_MSG);
                info.timeLine2.InsertMsg("m", 40);
                info.timeLine3 = new msgInfo("SYS_TITLE_LINE_TIME", eMsgKind.BARE_MSG);
                info.timeLine3.InsertMsg("time", "SYS_RETIME_3", eMsgKind.BARE_MSG);
                info.timeLine3.InsertMsg("m", 20);
                return info;
            }
        }


        //	リソース情報から、容量通知表示を取得する (bytes単位が基本)
        public static DownloadInfo GetInfo(long require) {
            DownloadInfo result = new DownloadInfo();
            long displayValue;

            // bytes で終わる場合は「200 B」という表記をする
            if (require < 1024) {
                result.fileSize = new msgInfo(require + " B", eMsgKind.SYSTEM);
            }
            else {
                // 小数点以下の値
                int noteValue = 0;

                // GB以上の値は取りあえず無視 1024KB以上
                displayValue = require;
                int i = 0;
                for (; i < 3; ++i ) {
                    // Each pass keeps one decimal digit, truncated from the remainder:
                    // remainder/102 ranges from 0 to 10 and is capped at 9. For example, 2047
                    // bytes gives remainder 1023, digit 9 and the label '1.9 KB'.
                    noteValue = Mathf.Min( 9, (int)(displayValue%1024) / 102 );
                    displayValue /= 1024;
                    // Stops at the first unit below 1024, with i counting the divisions after the
                    // first. For 5,000,000 bytes, pass 0 gives 4882 with digit 8 and pass 1 gives
                    // 4 with digit 7, so i=1 and the label is '4.7 MB'.
                    if (displayValue < 1024) { break; }
                }
                // If all three passes run without a break, i ends at 3 and the size is still
                // labeled GB, with a number of 1024 or more.
                string szKind = (i==0) ? " KB" : ((i==1) ? " MB" : " GB");
                // A zero decimal digit is dropped: 1,048,576 bytes divides to exactly 1 with digit
                // 0 and prints '1 MB' instead of '1.0 MB'.
                result.fileSize = new msgInfo((noteValue == 0) ? ""+displayValue+szKind : ""+displayValue+"."+noteValue+szKind, eMsgKind.BARE_MSG);
            }

            // サーバーとのtimeOutやキャッシュクリアの条件を考えると3.0M/secもでない
            long minute = require / (3*1024*1024);

            // The three lines use minute, minute/5 and minute/10, each raised to at least 1. So 33
            // gives 33, 6 and 3, while 5,000,000 bytes gives 1, 1 and 1.
            result.timeLine1 = new msgInfo("SYS_RETIME_3", eMsgKind.BARE_MSG); result.timeLine1.InsertMsg("m", System.Math.Max(1,minute));
            result.timeLine2 = new msgInfo("SYS_RETIME_3", eMsgKind.BARE_MSG); result.timeLine2.InsertMsg("m", System.Math.Max(1,minute/5));
            result.timeLine3 = new msgInfo("SYS_TITLE_LINE_TIME", eMsgKind.BARE_MSG); result.timeLine3.InsertMsg("time", "SYS_RETIME_3", eMsgKind.BARE_MSG); result.timeLine3.InsertMsg("m", System.Math.Max(1,minute/10));
            return result;
        }

        /// <summary>
        /// Each of these wrappers only chooses which byte count, from AssetDownloader or
        /// dbEncryptFileMap, is fed to GetInfo.
        /// </summary>
        public static DownloadInfo GetFullDownloadInfo() {
            return GetInfo(AssetDownloader.instance.GetServerUpdateAssetFileSize());
        }

        public static DownloadInfo GetUpdateInfo() {
            return GetInfo(AssetDownloader.instance.GetUpdateAssetFileSize());
        }

        public static DownloadInfo GetPriorityInfo() {
            return GetInfo(AssetDownloader.instance.amountDownloadFileSize);
        }

        //	ムービー情報に、容量通知表示を取得する (bytes単位が基本)
        public static DownloadInfo GetMovieInfo(string filename) {
            return GetInfo(dbEncryptFileMap.instance.GetFileSize(filename));
        }
    }
}

//---------------------------------------------------------------------------
//	タイトル：ダウロード
//---------------------------------------------------------------------------
public class euiTitleDownloading : euiScene
{
	//-----------------------------------------------------
	//	Parameter
	//-----------------------------------------------------
	private const float LogoY = 130f;


	//-----------------------------------------------------
	//	Field
	//-----------------------------------------------------
	private nguiObject m_logoDQ;


	//-----------------------------------------------------
	//	Scene
	//-----------------------------------------------------
	override protected System.Collections.IEnumerator SceneMain()
	{
		// 初期化未了
		isInit = false;

		// 読み込み
		Load();

		// 読み込み待ち
		while (!IsLoaded()) {
			// Polls every frame until the logo asset has finished loading.
			yield return null;
		}

		// 読み込んだら表示
		if(IsError()) {
			// A failed logo load ends the scene and leaves isInit false, which Downloading.Update
			// is waiting on.
			EndScene();
			yield break;
		}

		// 初期化
		Init();

		// 初期化完了
		isInit = true;
	}

	override protected void FinalizeScene()
	{
		// Unload also calls Progress.Unload, so tearing down this scene takes the shared progress
		// bar with it.
		Unload();
	}
		
	//-----------------------------------------------------
	//	Load
	//-----------------------------------------------------
	public void Load()
	{
		if(m_logoDQ == null) {
			m_logoDQ = LoadObject("Title_Anime_UI");	
		}
	}

	public void Unload()
	{
        if (m_logoDQ != null) {
            m_logoDQ.Unload();
            m_logoDQ = null;
        }
		Earth.TitleUI.Progress.Unload();
	}

	public bool IsLoaded()
	{
		// A null logo counts as loaded and as not failed, so these checks only wait on a load that
		// is actually in progress.
		if(m_logoDQ != null && !m_logoDQ.isLoaded) {
			return false;
		}
		return true;
	}

	public bool IsError()
	{
		if(m_logoDQ != null && m_logoDQ.isError) {
			return true;
		}
		return false;
	}

	//-----------------------------------------------------
	//	表示
	//-----------------------------------------------------
	override protected void SetVisible(bool visible)
	{
		if(m_visible != visible) {
			m_visible = visible;
			UpdateVisible();
		}
	}

	private void UpdateVisible()
	{
		if(m_logoDQ != null && m_logoDQ.transform != null) {
			if(m_visible) {
				// Showing plays 'idle' rather than 'open' and calls OnAnimEventLogo with 'open'
				// directly, so the progress bar opens at once instead of waiting for an animation
				// event.
				uiUtil.PlayAnim(m_logoDQ.transform, "idle");
				OnAnimEventLogo(m_logoDQ.gameObject, "open");
			}
			else {
                uiUtil.PlayAnim(m_logoDQ.transform, "close");
            }
        }
		// すでに終了しているならゲージを表示しない
		if (!m_visible) {
			// The progress bar is closed whenever the scene is hidden, even if the logo was never
			// instantiated.
			Earth.TitleUI.Progress.Close();
		}
	}
	/// <summary>
	/// Always returns true, so callers treat this scene as active whether or not it is shown.
	/// </summary>
	public override bool IsActive() {
		// このシーンは残り続けた方がいい。
		return true;
	}
	//-----------------------------------------------------
	//	Init
	//-----------------------------------------------------
	private void Init()
	{
		// 親に追加
		if(m_logoDQ != null && m_logoDQ.gameObject == null) {
			float scale = uiUtil.GetFullScreenScaleAir();
			m_logoDQ.Instantiate(m_transform);
			m_logoDQ.transform.localScale = Vector3.one * scale;
			// The vertical offset is scaled together with the logo; at scale 2 the logo sits at y
			// = 260.
			m_logoDQ.transform.localPosition = new Vector3(0, LogoY*scale);
			uiUtil.InitAnim(m_logoDQ.transform, new string[] {"open", "close", "idle", "idle_out"} );
			uiUtil.RegisterAnimCallBack(m_logoDQ.transform, OnAnimEventLogo);
			// The logo starts inactive and only appears through UpdateVisible.
			uiUtil.SetActive(m_logoDQ, false);
		}
	}
	// アニメーション終了時にに隠す
	private void OnAnimEventTitleUI(GameObject obj, string t)
	{
		if(t == "close") {
			uiUtil.SetActive(obj, false);
		}
	}

	private void OnAnimEventLogo(GameObject obj, string t)
	{
        if (t == "open") {
			// titleEndFileVerify decides which progress mode opens: the download bar when it is
			// set, the file-check bar otherwise.
			if(SingletonMonoBehaviour<euiSceneMng>.instance.titleEndFileVerify) {
				Earth.TitleUI.Progress.OpenDownload();
			}
			else {
                Earth.TitleUI.Progress.OpenFileCheck();
			}
        }else
        if(t == "close") {
			// The end of 'close' hides the logo object, but the scene itself stays alive.
			uiUtil.SetActive(obj, false);
		}
	}
}


namespace Earth.TitleUI {
    public static class Downloading {

        /// <summary>
        /// タイトル　ダウンロードを行う時の動画表示部分をロード
        /// </summary>
        public static euiTitleDownloading Load() {
            // Downloading.Update treats a null result from StartMissingScene as having no logo
            // scene.
            euiTitleDownloading scene = nguiMng.instance.StartMissingScene<euiTitleDownloading>();
            return scene;
        }

        //---------------------------------------------------------------------------
        //	Util
        //---------------------------------------------------------------------------
        //	DLとかを表示させたままにする
        public static System.Collections.IEnumerator Update(Func<bool> isDownloading) {
            // A null delegate makes the coroutine finish at once without loading anything.
            if (isDownloading != null) {
                euiTitleSky titleSky = Sky.Load();
                euiTitleBG titleBG = BG.Load();
                euiTitleDownloading titleDL = Load();

                // Render queue for the closing fade, set 100 above the logo scene's own queue, or
                // 0 when that scene is missing.
                int rq = (titleDL == null)? 0 : titleDL.renderQueue + 100;

                bool loading = true;
                while (loading) {
                    loading = false;
                    // Null scenes are skipped. The loop always yields at least one frame and
                    // continues until every present scene reports isInit.
                    if (titleSky != null && titleSky.isInit == false) { loading = true; }
                    if (titleBG != null && titleBG.isInit == false) { loading = true; }
                    if (titleDL != null && titleDL.isInit == false) { loading = true; }
                    yield return null;
                }

                // すでに非表示であり且つブラックだった場合
                nguiMng.instance.FadeTo(false, 0, 1.0f, 0.0f);

                // ロードが終わったら表示
                SoundMng.instance.PushBGM("DATA_DOWNLOAD", false, 1100);
                if (titleSky != null) { titleSky.Disp(); }
                if (titleBG != null) { titleBG.Disp(); }
                if (titleDL != null) { titleDL.Disp(); }

                //----------------
                // ( ここからはダウンロードの進捗をみる )
                //----------------

                // ダウンロードのプログレスバーが表示するのを待つ
                while (!Progress.IsActive()) {
                    yield return null;
                }

                // 終了待ち
                while (isDownloading != null) {
                    // The delegate is polled once per frame, and its first false return ends the
                    // wait.
                    if (isDownloading() == false) { break; }
                    yield return null;
                }


                //----------------
                // 終了処理
                //----------------

                // プログレスバー このや保証する為、明示的にkickを呼んでやる
                Progress.SetComplete();

                // ちょっと待ってまって非表示(CおCが揃い切らないと演出的に汎用でないので)
                yield return new WaitForSeconds(1.0f);

                SoundMng.instance.PopBGM(true);
                // This fade uses rq so it renders above the logo scene, and the loop below waits
                // for it to finish before the scenes are ended.
                nguiMng.instance.FadeTo(false, rq, 1.0f, 1.0f);
                while (nguiMng.instance.IsFadePlay()) {
                    yield return null;
                }

                if (titleSky != null) {
                    titleSky.EndScene(); titleSky = null;
                }
                if (titleBG != null) {
                    titleBG.EndScene(); titleBG = null;
                }
                if (titleDL != null) {
                    titleDL.EndScene(); titleDL = null;
                }
                // Called only after all three scenes have been ended.
                EarthUtil.SoftResetImmediate();
                yield return null;
            }
        }
    }
}
